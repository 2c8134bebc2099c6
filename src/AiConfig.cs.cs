/*
 * Dialog that edits the AI settings file: endpoint, model, key, timeout, default system prompt and
 * the named skill prompts. The constructor makes sure the file exists, loads it, builds the
 * controls and fills them. Saving writes the edited values back to the same path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PatentDocChecker
{
    /// <summary>AI 配置窗口：API 地址 / 模型 / 密钥 / 系统提示词。</summary>
    public class AiConfigForm : Form
    {
        private CheckBox chkEnabled;
        private TextBox txtEndpoint;
        private TextBox txtModel;
        private TextBox txtApiKey;
        private NumericUpDown numTimeout;
        private TextBox txtSystemPrompt;
        private DataGridView dgvSkills;
        private BindingSource bsSkills;
        private readonly string _path;
        private AiConfig _cfg;

        public AiConfigForm(string configPath)
        {
            _path = configPath;
            // The default file is created before Load, so the first run gets a populated config to
            // edit.
            AiConfig.EnsureDefaultConfig(_path);
            _cfg = AiConfig.Load(_path);
            InitializeComponent();
            LoadToUI();
        }

        private void InitializeComponent()
        {
            this.Text = "AI 配置";
            this.Width = 640;
            this.Height = 740;
            this.MinimumSize = new Size(560, 520);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;
            this.FormBorderStyle = FormBorderStyle.Sizable;

            var scroll = new Panel { Dock = DockStyle.Fill, AutoScroll = true, Padding = new Padding(12) };
            Controls.Add(scroll);

            var tbl = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                ColumnCount = 2,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(0)
            };
            tbl.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tbl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            scroll.Controls.Add(tbl);

            // 启用开关
            chkEnabled = new CheckBox { Text = "启用 AI 检查 / 辅助撰写", AutoSize = true };
            tbl.Controls.Add(chkEnabled);
            tbl.SetColumnSpan(chkEnabled, 2);

            // API 地址
            tbl.Controls.Add(new Label { Text = "API 地址（OpenAI 兼容）：", AutoSize = true, Anchor = AnchorStyles.Left });
            txtEndpoint = new TextBox { Anchor = AnchorStyles.Left | AnchorStyles.Right, Width = 360 };
            tbl.Controls.Add(txtEndpoint);
            var endpointTip = new Label { Text = "例如：http://127.0.0.1:8000/v1 或 https://api.openai.com/v1", AutoSize = true };
            tbl.Controls.Add(endpointTip);
            tbl.SetColumnSpan(endpointTip, 2);

            // 模型名
            tbl.Controls.Add(new Label { Text = "模型名称：", AutoSize = true });
            txtModel = new TextBox { Anchor = AnchorStyles.Left | AnchorStyles.Right, Width = 360 };
            tbl.Controls.Add(txtModel);
            var modelTip = new Label { Text = "本地 vLLM / Ollama 部署时填对应模型名，如 local-70b", AutoSize = true };
            tbl.Controls.Add(modelTip);
            tbl.SetColumnSpan(modelTip, 2);

            // 密钥
            tbl.Controls.Add(new Label { Text = "API 密钥：", AutoSize = true });
            txtApiKey = new TextBox
            {
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                Width = 360,
                PasswordChar = '*'
            };
            tbl.Controls.Add(txtApiKey);
            var apiKeyTip = new Label { Text = "本地模型通常可留空", AutoSize = true };
            tbl.Controls.Add(apiKeyTip);
            tbl.SetColumnSpan(apiKeyTip, 2);

            // 超时
            tbl.Controls.Add(new Label { Text = "超时（毫秒）：", AutoSize = true });
            numTimeout = new NumericUpDown
            {
                Minimum = 1000,
                Maximum = 600000,
                Increment = 1000,
                Width = 120
            };
            tbl.Controls.Add(numTimeout);
            tbl.Controls.Add(new Label { Text = "", AutoSize = true }); // 占位
            tbl.Controls.Add(new Label { Text = "", AutoSize = true }); // 占位

            // 系统提示词
            tbl.Controls.Add(new Label { Text = "系统提示词（检查类默认）：", AutoSize = true });
            tbl.SetColumnSpan(tbl.Controls[tbl.Controls.Count - 1], 2);
            txtSystemPrompt = new TextBox
            {
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                Multiline = true,
                ScrollBars = ScrollBars.Vertical,
                Height = 90,
                Width = 560
            };
            tbl.Controls.Add(txtSystemPrompt);
            tbl.SetColumnSpan(txtSystemPrompt, 2);

            // 技能（提示词）列表
            tbl.Controls.Add(new Label { Text = "技能 / 提示词（可增删，名称即技能标识）：", AutoSize = true });
            tbl.SetColumnSpan(tbl.Controls[tbl.Controls.Count - 1], 2);
            bsSkills = new BindingSource { DataSource = new System.ComponentModel.BindingList<AiConfig.AiSkill>(_cfg.skills ?? new List<AiConfig.AiSkill>()) };
            dgvSkills = new DataGridView
            {
                AutoGenerateColumns = false,
                DataSource = bsSkills,
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                Height = 170,
                Width = 560,
                AllowUserToAddRows = true,
                AllowUserToDeleteRows = true,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            var colName = new DataGridViewTextBoxColumn { HeaderText = "技能名称", DataPropertyName = "name", FillWeight = 30, MinimumWidth = 120 };
            var colPrompt = new DataGridViewTextBoxColumn { HeaderText = "提示词", DataPropertyName = "prompt", FillWeight = 70, MinimumWidth = 240 };
            colPrompt.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            dgvSkills.Columns.AddRange(colName, colPrompt);
            tbl.Controls.Add(dgvSkills);
            tbl.SetColumnSpan(dgvSkills, 2);

            // 增删按钮
            var skillBtnPanel = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, FlowDirection = FlowDirection.LeftToRight };
            var btnAdd = new Button { Text = "新增技能", AutoSize = true };
            btnAdd.Click += (s, e) => { dgvSkills.EndEdit(); bsSkills.Add(new AiConfig.AiSkill()); };
            var btnDel = new Button { Text = "删除选中", AutoSize = true };
            btnDel.Click += (s, e) =>
            {
                if (dgvSkills.CurrentRow != null)
                {
                    var item = dgvSkills.CurrentRow.DataBoundItem as AiConfig.AiSkill;
                    if (item != null) bsSkills.Remove(item);
                }
            };
            skillBtnPanel.Controls.Add(btnAdd);
            skillBtnPanel.Controls.Add(btnDel);
            tbl.Controls.Add(skillBtnPanel);
            tbl.SetColumnSpan(skillBtnPanel, 2);

            // 按钮
            var btnPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.RightToLeft,
                Height = 46,
                Padding = new Padding(0, 6, 12, 6),
                BackColor = SystemColors.Control
            };

            var btnCancel = new Button
            {
                Text = "取消",
                DialogResult = DialogResult.Cancel,
                Width = 80,
                Height = 28
            };
            var btnOk = new Button
            {
                Text = "保存",
                Width = 80,
                Height = 28
            };
            btnOk.Click += BtnOk_Click;

            btnPanel.Controls.Add(btnCancel);
            btnPanel.Controls.Add(btnOk);
            this.Controls.Add(btnPanel);

            this.CancelButton = btnCancel;
            this.AcceptButton = btnOk;
        }

        private void LoadToUI()
        {
            chkEnabled.Checked = _cfg.enabled;
            txtEndpoint.Text = _cfg.endpoint ?? "";
            txtModel.Text = _cfg.model ?? "";
            txtApiKey.Text = _cfg.apiKey ?? "";
            // Clamped into the spinner's range because setting Value outside it throws: 0 becomes
            // 60000, 900000 becomes 600000, and 500 becomes 1000.
            numTimeout.Value = Math.Max(numTimeout.Minimum, Math.Min(numTimeout.Maximum,
                _cfg.timeoutMs <= 0 ? 60000 : _cfg.timeoutMs));
            txtSystemPrompt.Text = _cfg.systemPrompt ?? "";
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            // Commits a cell still being edited so its text reaches the bound skill before the
            // list is read.
            dgvSkills.EndEdit();
            _cfg.enabled = chkEnabled.Checked;
            _cfg.endpoint = txtEndpoint.Text.Trim();
            _cfg.model = txtModel.Text.Trim();
            _cfg.apiKey = txtApiKey.Text;
            _cfg.timeoutMs = (int)numTimeout.Value;
            _cfg.systemPrompt = txtSystemPrompt.Text;
            var list = new List<AiConfig.AiSkill>();
            // Rows whose name and prompt are both blank are dropped; the API key, unlike endpoint
            // and model, is stored untrimmed.
            foreach (AiConfig.AiSkill s in bsSkills.List)
                if (s != null && (!string.IsNullOrWhiteSpace(s.name) || !string.IsNullOrWhiteSpace(s.prompt)))
                    list.Add(s);
            _cfg.skills = list;
            // The window closes only once the file is written; a failed save keeps the input.
            try { _cfg.Save(_path); DialogResult = DialogResult.OK; }
            catch (Exception ex) { MessageBox.Show("保存失败：" + ex.Message, "专利工具"); }
        }
    }
}
