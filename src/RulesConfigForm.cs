/*
 * Provides three dialogs for editing the custom rule configuration. The list window loads the
 * config once and edits that in-memory copy through the rule and exclusion dialogs. It writes the
 * config to disk only when Save finds no validation errors in any non-null rule. Each list row's
 * Tag holds the rule's position in the config list, so each add, edit or delete is followed by a
 * rebuild of the list to keep the tags in step. The rule dialog builds a fresh rule object on OK
 * and sets Result only after that rule passes validation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PatentDocChecker
{
    /// <summary>
    /// 规则配置窗口：左侧规则列表 + 按钮（新增/编辑/删除/保存）。
    /// </summary>
    public class RulesConfigForm : Form
    {
        private readonly string _path;
        private RuleEngine.RuleConfig _cfg;
        private ListView _list;

        public RulesConfigForm(string configPath)
        {
            _path = configPath;
            RuleEngine.EnsureDefaultConfig(_path);
            // A null load result and a null rule list are both replaced with empty ones, so the
            // rest of the form can index rules without null checks.
            _cfg = RuleEngine.Load(_path) ?? new RuleEngine.RuleConfig { rules = new List<RuleEngine.Rule>() };
            if (_cfg.rules == null) _cfg.rules = new List<RuleEngine.Rule>();
            InitializeComponent();
            RefreshList();
        }

        private void InitializeComponent()
        {
            this.Text = "形式问题检查规则设置";
            this.Width = 900;
            this.Height = 600;
            this.MinimumSize = new Size(680, 440);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = true;

            _list = new ListView
            {
                View = View.Details, FullRowSelect = true, GridLines = true,
                Top = 12, Left = 12, Width = 704, Height = 380,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            _list.Columns.Add(new ColumnHeader { Text = "名称", Width = 220 });
            _list.Columns.Add(new ColumnHeader { Text = "类型", Width = 100 });
            _list.Columns.Add(new ColumnHeader { Text = "严重度", Width = 90 });
            _list.Columns.Add(new ColumnHeader { Text = "类别", Width = 200 });
            _list.Columns.Add(new ColumnHeader { Text = "启用", Width = 70 });
            _list.DoubleClick += (s, e) => EditSelected();
            this.Controls.Add(_list);

            var btnPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft,
                Height = 54, Padding = new Padding(0, 6, 12, 6),
                BackColor = Color.FromArgb(238, 238, 238)
            };
            var close = new Button { Text = "关闭", DialogResult = DialogResult.Cancel, AutoSize = true, Height = 34 };
            var save = new Button { Text = "保存", AutoSize = true, Height = 34 };
            var del = new Button { Text = "删除", AutoSize = true, Height = 34 };
            var edit = new Button { Text = "编辑", AutoSize = true, Height = 34 };
            var add = new Button { Text = "新增规则", AutoSize = true, Height = 34 };
            var excl = new Button { Text = "排除提示", AutoSize = true, Height = 34 };
            save.Click += BtnSave_Click;
            del.Click += BtnDelete_Click;
            edit.Click += (s, e) => EditSelected();
            add.Click += BtnAdd_Click;
            excl.Click += BtnExclusions_Click;
            btnPanel.Controls.Add(close);
            btnPanel.Controls.Add(save);
            btnPanel.Controls.Add(del);
            btnPanel.Controls.Add(edit);
            btnPanel.Controls.Add(add);
            btnPanel.Controls.Add(excl);
            this.Controls.Add(btnPanel);

            this.CancelButton = close;
        }

        private void RefreshList()
        {
            _list.Items.Clear();
            for (int i = 0; i < _cfg.rules.Count; i++)
            {
                var r = _cfg.rules[i];
                if (r == null) continue;
                // Tag stores the index into _cfg.rules, not the rule itself. Null entries get no
                // row but keep their index, so tags still point to the right rule. Missing fields
                // show display defaults that are not written back to the rule.
                var item = new ListViewItem(r.name ?? r.id ?? "(未命名)") { Tag = i };
                item.SubItems.Add(r.type ?? "keyword");
                item.SubItems.Add(r.severity ?? "警告");
                item.SubItems.Add(r.category ?? "");
                item.SubItems.Add(r.enabled ? "是" : "否");
                _list.Items.Add(item);
            }
        }

        private void EditSelected()
        {
            if (_list.SelectedItems.Count == 0) return;
            int idx = (int)_list.SelectedItems[0].Tag;
            if (idx < 0 || idx >= _cfg.rules.Count) return;
            using (var dlg = new RuleEditForm(_cfg.rules[idx]))
            {
                if (dlg.ShowDialog() == DialogResult.OK && dlg.Result != null)
                {
                    // The edited rule replaces the old object at the same index, and because the
                    // dialog reuses the old id, the entry keeps its identity.
                    _cfg.rules[idx] = dlg.Result;
                    RefreshList();
                }
            }
        }

        private void BtnAdd_Click(object sender, EventArgs e)
        {
            using (var dlg = new RuleEditForm(null))
            {
                if (dlg.ShowDialog() == DialogResult.OK && dlg.Result != null)
                {
                    _cfg.rules.Add(dlg.Result);
                    RefreshList();
                }
            }
        }

        private void BtnDelete_Click(object sender, EventArgs e)
        {
            if (_list.SelectedItems.Count == 0) return;
            int idx = (int)_list.SelectedItems[0].Tag;
            if (idx >= 0 && idx < _cfg.rules.Count)
            {
                // RemoveAt shifts every later rule down by one, so the list must be rebuilt at
                // once; otherwise later rows would carry stale indexes.
                _cfg.rules.RemoveAt(idx);
                RefreshList();
            }
        }

        private void BtnExclusions_Click(object sender, EventArgs e)
        {
            using (var dlg = new ExclusionsEditForm(_cfg.exclusions))
            {
                // Exclusions change only on OK, and the dialog's trimmed, deduplicated list
                // replaces the previous one.
                if (dlg.ShowDialog() == DialogResult.OK)
                    _cfg.exclusions = dlg.Result;
            }
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            // 校验：保存前逐条校验每条规则，阻止落盘非法规则
            var invalid = new List<string>();
            for (int i = 0; i < _cfg.rules.Count; i++)
            {
                var r = _cfg.rules[i];
                if (r == null) continue;
                var errs = RuleEngine.ValidateRule(r);
                if (errs.Count > 0)
                {
                    // Rules are labelled by name, then id, then a 1-based position; for example,
                    // the third rule with neither name nor id is shown as 第3条.
                    string label = r.name ?? r.id ?? ("第" + (i + 1) + "条");
                    foreach (var err in errs)
                        invalid.Add("• [" + label + "] " + err);
                }
            }
            if (invalid.Count > 0)
            {
                MessageBox.Show("以下规则不合法，已阻止保存，请修正：\n\n" + string.Join("\n", invalid),
                    "规则不合法", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            try
            {
                RuleEngine.Save(_path, _cfg);
                // The form closes only after a successful write and once the notice is
                // acknowledged; if Save throws, the window stays open with the edits intact.
                if (MessageBox.Show("已保存规则配置，重新检查即可生效。", "专利工具", MessageBoxButtons.OK, MessageBoxIcon.Information) == DialogResult.OK)
                    this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("保存失败：" + ex.Message, "专利工具");
            }
        }
    }

    /// <summary>
    /// 单条规则编辑窗口：名称、类型(关键词列表/正则)、严重度、类别、启用，及提示与建议。
    /// </summary>
    public class RuleEditForm : Form
    {
        private RuleEngine.Rule _result;
        private string _existingId;

        private TextBox txtName;
        private TextBox txtCategory;
        private TextBox txtMatch;
        private TextBox txtMessage;
        private TextBox txtSuggestion;
        private ComboBox cmbType;
        private ComboBox cmbSeverity;
        private ComboBox cmbScope;
        private CheckBox chkEnabled;
        private Label lblMatch;

        public RuleEditForm(RuleEngine.Rule existing)
        {
            // Keeping the original id lets BtnOk_Click reuse it, so an edited rule is not given a
            // new tick-based id.
            if (existing != null) _existingId = existing.id;
            InitializeComponent();
            if (existing != null)
            {
                txtName.Text = existing.name ?? "";
                cmbType.Text = existing.type ?? "keyword";
                // The severity box offers only 错误 and 警告, so a stored 提示 is shown as 警告 and is
                // saved that way if the dialog is confirmed.
                cmbSeverity.Text = existing.severity == "提示" ? "警告" : (existing.severity ?? "警告");
                chkEnabled.Checked = existing.enabled;
                txtCategory.Text = existing.category ?? "用词规范(自定义)";
                cmbScope.Text = existing.scope == "claims" ? "仅权利要求" : "全部文档";
                txtMessage.Text = existing.message ?? "";
                txtSuggestion.Text = existing.suggestion ?? "";
                // Keywords take precedence: when a rule has both keywords and a pattern, only the
                // keywords are loaded into the match box, one per line.
                if (existing.keywords != null && existing.keywords.Count > 0)
                    txtMatch.Text = string.Join(Environment.NewLine, existing.keywords);
                else
                    txtMatch.Text = existing.pattern ?? "";
            }
            else
            {
                cmbType.Text = "keyword";
                cmbSeverity.Text = "警告";
                chkEnabled.Checked = true;
                txtCategory.Text = "用词规范(自定义)";
            }
            UpdateMatchLabel();
            // The handler is attached after the initial values are set, so the explicit call above
            // is what labels the match box for the starting type.
            cmbType.SelectedIndexChanged += (s, e) => UpdateMatchLabel();
        }

        private void UpdateMatchLabel()
        {
            lblMatch.Text = cmbType.Text == "regex" ? "正则模式（一行，如：与和|和于）：" : "匹配词（每行一个，如：最佳）：";
        }

        private void InitializeComponent()
        {
            this.Text = "编辑规则";
            this.Width = 760;
            this.Height = 1000;
            this.MinimumSize = new Size(640, 760);
            this.StartPosition = FormStartPosition.CenterParent;
            this.MaximizeBox = true;

            var main = new Panel { Dock = DockStyle.Fill, AutoScroll = true, Padding = new Padding(12) };
            this.Controls.Add(main);

            int y = 0;
            main.Controls.Add(new Label { Text = "规则名称：", Top = y, Left = 0, AutoSize = true }); y += 30;
            txtName = new TextBox { Top = y, Left = 0, Width = 700, Height = 34, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right }; main.Controls.Add(txtName); y += 48;

            main.Controls.Add(new Label { Text = "类型：", Top = y, Left = 0, AutoSize = true }); y += 30;
            cmbType = new ComboBox { Top = y, Left = 0, Width = 200, Height = 34, DropDownStyle = ComboBoxStyle.DropDownList };
            cmbType.Items.AddRange(new object[] { "keyword", "regex" }); main.Controls.Add(cmbType); y += 48;

            main.Controls.Add(new Label { Text = "严重度：", Top = y, Left = 0, AutoSize = true }); y += 30;
            cmbSeverity = new ComboBox { Top = y, Left = 0, Width = 200, Height = 34, DropDownStyle = ComboBoxStyle.DropDownList };
            cmbSeverity.Items.AddRange(new object[] { "错误", "警告" }); main.Controls.Add(cmbSeverity); y += 48;

            main.Controls.Add(new Label { Text = "适用范围：", Top = y, Left = 0, AutoSize = true }); y += 30;
            cmbScope = new ComboBox { Top = y, Left = 0, Width = 240, Height = 34, DropDownStyle = ComboBoxStyle.DropDownList };
            cmbScope.Items.AddRange(new object[] { "全部文档", "仅权利要求" });
            cmbScope.SelectedIndex = 0; main.Controls.Add(cmbScope); y += 48;

            chkEnabled = new CheckBox { Text = "启用该规则", Top = y, Left = 0, AutoSize = true, Checked = true }; main.Controls.Add(chkEnabled); y += 34;

            main.Controls.Add(new Label { Text = "类别：", Top = y, Left = 0, AutoSize = true }); y += 30;
            txtCategory = new TextBox { Top = y, Left = 0, Width = 700, Height = 34, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right }; main.Controls.Add(txtCategory); y += 48;

            lblMatch = new Label { Text = "匹配词（每行一个，如：最佳）：", Top = y, Left = 0, AutoSize = true }; main.Controls.Add(lblMatch); y += 30;
            txtMatch = new TextBox
            {
                Top = y, Left = 0, Width = 700, Height = 180,
                Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };
            main.Controls.Add(txtMatch); y += 198;

            main.Controls.Add(new Label { Text = "提示信息（{0} 会被替换为命中内容）：", Top = y, Left = 0, AutoSize = true }); y += 30;
            txtMessage = new TextBox { Top = y, Left = 0, Width = 700, Height = 34, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right }; main.Controls.Add(txtMessage); y += 48;

            main.Controls.Add(new Label { Text = "修改建议：", Top = y, Left = 0, AutoSize = true }); y += 30;
            txtSuggestion = new TextBox { Top = y, Left = 0, Width = 700, Height = 34, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right }; main.Controls.Add(txtSuggestion); y += 48;

            var btnPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft,
                Height = 54, Padding = new Padding(0, 6, 12, 6),
                BackColor = Color.FromArgb(238, 238, 238)
            };
            var btnCancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, AutoSize = true, Height = 34 };
            var btnOk = new Button { Text = "确定", AutoSize = true, Height = 34 };
            btnOk.Click += BtnOk_Click;
            btnPanel.Controls.Add(btnCancel);
            btnPanel.Controls.Add(btnOk);
            this.Controls.Add(btnPanel);

            this.CancelButton = btnCancel;
            this.AcceptButton = btnOk;
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            var rule = new RuleEngine.Rule();
            rule.id = string.IsNullOrEmpty(_existingId) ? "custom_" + DateTime.Now.Ticks : _existingId;
            rule.name = txtName.Text.Trim();
            // Any type other than regex is stored as keyword, and the scope display text is mapped
            // back to claims or all.
            rule.type = cmbType.Text == "regex" ? "regex" : "keyword";
            rule.severity = cmbSeverity.Text;
            rule.scope = cmbScope.Text == "仅权利要求" ? "claims" : "all";
            rule.enabled = chkEnabled.Checked;
            rule.category = string.IsNullOrWhiteSpace(txtCategory.Text) ? "用词规范(自定义)" : txtCategory.Text.Trim();
            rule.message = txtMessage.Text.Trim();
            rule.suggestion = txtSuggestion.Text.Trim();

            if (rule.type == "regex")
            {
                // 正则：取单行文本；去除所有换行符，避免多行被当成多个模式
                rule.pattern = txtMatch.Text.Trim().Replace("\r", "").Replace("\n", "");
                rule.keywords = null;
            }
            else
            {
                var kws = new List<string>();
                // Each non-empty line becomes one keyword after trimming, and duplicates are
                // dropped by exact string comparison in first-seen order; for example, the lines
                // 最佳, 最佳 and 最优 give the list 最佳, 最优.
                foreach (var line in txtMatch.Text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var k = line.Trim();
                    if (!string.IsNullOrEmpty(k) && !kws.Contains(k)) kws.Add(k);
                }
                rule.keywords = null;
                rule.pattern = null;
                // Only one of keywords or pattern is set for a keyword rule; when no keywords
                // remain, ValidateRule receives null keywords and an empty pattern.
                if (kws.Count > 0) rule.keywords = kws;
                else rule.pattern = "";
            }

            // 校验：阻止保存非法规则（关键词为空 / 正则非法），避免无意义甚至卡死的规则落盘
            var validationErrors = RuleEngine.ValidateRule(rule);
            if (validationErrors.Count > 0)
            {
                MessageBox.Show("规则存在以下问题，请修正后再确定：\n\n" + string.Join("\n", validationErrors),
                    "规则不合法", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            _result = rule;
            // The OK button has no DialogResult of its own, so the modal dialog closes only here,
            // after validation passes; a failed check leaves it open with the input kept.
            DialogResult = DialogResult.OK;
        }

        public RuleEngine.Rule Result { get { return _result; } }
    }

    /// <summary>
    /// 排除提示语句编辑窗口：每行一句话，这些语句内部的任何命中都不再提示。
    /// </summary>
    public class ExclusionsEditForm : Form
    {
        private TextBox txtExclusions;
        private List<string> _result;

        public ExclusionsEditForm(List<string> existing)
        {
            InitializeComponent();
            txtExclusions.Text = existing != null ? string.Join(Environment.NewLine, existing) : "";
        }

        private void InitializeComponent()
        {
            this.Text = "编辑排除提示语句";
            this.Width = 760;
            this.Height = 600;
            this.MinimumSize = new Size(640, 480);
            this.StartPosition = FormStartPosition.CenterParent;
            this.MaximizeBox = true;

            var main = new Panel { Dock = DockStyle.Fill, AutoScroll = true, Padding = new Padding(12) };
            this.Controls.Add(main);

            var lbl = new Label { Text = "以下每行输入一句需要整体排除提示的话（这些语句内部的任何命中都不再提示）：", Top = 0, Left = 0, Width = 700, AutoSize = true };
            main.Controls.Add(lbl);
            txtExclusions = new TextBox
            {
                Top = 30, Left = 0, Width = 700, Height = 400,
                Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            main.Controls.Add(txtExclusions);

            var btnPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft,
                Height = 54, Padding = new Padding(0, 6, 12, 6),
                BackColor = Color.FromArgb(238, 238, 238)
            };
            var btnCancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, AutoSize = true, Height = 34 };
            var btnOk = new Button { Text = "确定", DialogResult = DialogResult.OK, AutoSize = true, Height = 34 };
            btnOk.Click += BtnOk_Click;
            btnPanel.Controls.Add(btnCancel);
            btnPanel.Controls.Add(btnOk);
            this.Controls.Add(btnPanel);

            this.CancelButton = btnCancel;
            this.AcceptButton = btnOk;
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            var list = new List<string>();
            foreach (var line in txtExclusions.Text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var s = line.Trim();
                // Uses the same trimming and first-seen deduplication as keyword entry; an empty
                // box yields an empty list rather than null, so confirming it clears all
                // exclusions.
                if (!string.IsNullOrEmpty(s) && !list.Contains(s)) list.Add(s);
            }
            _result = list;
            DialogResult = DialogResult.OK;
        }

        public List<string> Result { get { return _result; } }
    }
}
