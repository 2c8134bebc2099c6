/*
 * Two small dialogs. One shows generated text read-only, with copy, confirm and cancel buttons.
 * The other lists the named skills and returns the chosen name. Both close through DialogResult,
 * and the caller acts on OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PatentDocChecker
{
    /// <summary>
    /// AI 生成内容预览窗口：完整展示生成文本，用户可滚动由头至尾阅读、
    /// 复制到剪贴板，再人工判断无误后点“确定”写入文档（避免插入式输出根本看不清）。
    /// </summary>
    public class AiPreviewForm : Form
    {
        private TextBox _txt;
        private readonly string _content;

        public AiPreviewForm(string title, string content)
        {
            _content = content ?? "";
            InitializeComponent(title);
        }

        private void InitializeComponent(string title)
        {
            this.Text = title;
            this.Width = 760;
            this.Height = 640;
            this.MinimumSize = new Size(560, 420);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = true;

            var scroll = new Panel { Dock = DockStyle.Fill, AutoScroll = true, Padding = new Padding(12) };
            this.Controls.Add(scroll);

            var tip = new Label
            {
                Text = "以下为 AI 生成内容，确认后点击「确定」写入文档（可先复制到剪贴板人工校对）：",
                AutoSize = true,
                Dock = DockStyle.Top,
                Margin = new Padding(0, 0, 0, 8)
            };
            scroll.Controls.Add(tip);

            _txt = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                Dock = DockStyle.Fill,
                Font = new Font("微软雅黑", 11f),
                Text = _content
            };
            scroll.Controls.Add(_txt);
            _txt.BringToFront();

            var btnPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.RightToLeft,
                Height = 54,
                Padding = new Padding(0, 6, 12, 6),
                BackColor = Color.FromArgb(238, 238, 238)
            };

            var btnCancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, AutoSize = true, Height = 34 };
            var btnCopy = new Button { Text = "复制到剪贴板", AutoSize = true, Height = 34 };
            btnCopy.Click += (s, e) => { try { Clipboard.SetText(_content); MessageBox.Show("已复制到剪贴板。", "专利工具"); } catch (Exception ex) { MessageBox.Show("复制失败：" + ex.Message, "专利工具"); } };
            var btnOk = new Button { Text = "确定（写入）", DialogResult = DialogResult.OK, AutoSize = true, Height = 34 };

            btnPanel.Controls.Add(btnCancel);
            btnPanel.Controls.Add(btnCopy);
            btnPanel.Controls.Add(btnOk);
            this.Controls.Add(btnPanel);

            this.CancelButton = btnCancel;
            this.AcceptButton = btnOk;
        }
    }

    /// <summary>
    /// 技能选择窗口：列出已在「AI 配置」中定义的技能/提示词，用户选择后由该技能的提示词执行。
    /// </summary>
    public class AiSkillPickerForm : Form
    {
        private ListBox _lst;
        private readonly List<AiConfig.AiSkill> _skills;

        /// <summary>
        /// Set only when TryOk accepts a real skill; it stays null after Cancel.
        /// </summary>
        public string SelectedName { get; private set; }

        public AiSkillPickerForm(List<AiConfig.AiSkill> skills)
        {
            _skills = skills ?? new List<AiConfig.AiSkill>();
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.Text = "选择 AI 技能";
            this.Width = 520;
            this.Height = 420;
            this.MinimumSize = new Size(420, 320);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;

            var scroll = new Panel { Dock = DockStyle.Fill, AutoScroll = true, Padding = new Padding(12) };
            this.Controls.Add(scroll);

            var tip = new Label
            {
                Text = "选择要应用于选中文本的 AI 技能：",
                AutoSize = true,
                Dock = DockStyle.Top,
                Margin = new Padding(0, 0, 0, 8)
            };
            scroll.Controls.Add(tip);

            _lst = new ListBox { Dock = DockStyle.Fill, Font = new Font("微软雅黑", 11f) };
            foreach (var s in _skills) if (s != null && !string.IsNullOrWhiteSpace(s.name)) _lst.Items.Add(s.name);
            if (_lst.Items.Count == 0) _lst.Items.Add("（未配置技能，请先在「AI 配置」中新增）");
            _lst.DoubleClick += (s, e) => TryOk();
            scroll.Controls.Add(_lst);
            _lst.BringToFront();

            var btnPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.RightToLeft,
                Height = 54,
                Padding = new Padding(0, 6, 12, 6),
                BackColor = Color.FromArgb(238, 238, 238)
            };
            var btnCancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, AutoSize = true, Height = 34 };
            var btnOk = new Button { Text = "确定", AutoSize = true, Height = 34 };
            btnOk.Click += (s, e) => TryOk();
            btnPanel.Controls.Add(btnCancel);
            btnPanel.Controls.Add(btnOk);
            this.Controls.Add(btnPanel);

            this.CancelButton = btnCancel;
            this.AcceptButton = btnOk;
        }

        private void TryOk()
        {
            string sel = _lst.SelectedItem as string;
            // The placeholder entry starts with "（", so picking it, or picking nothing, shows a
            // message and leaves the dialog open.
            if (!string.IsNullOrWhiteSpace(sel) && !sel.StartsWith("（"))
            {
                SelectedName = sel;
                this.DialogResult = DialogResult.OK;
            }
            else MessageBox.Show("请先选择一个技能。", "专利工具");
        }
    }
}
