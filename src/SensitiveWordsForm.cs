/*
 * Lets the user switch the sensitive-word check on or off and edit its word list, then writes both
 * back to the config file. The config is loaded once in the constructor; if loading throws, a new
 * config object is used, and saving then replaces the file's contents.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PatentDocChecker
{
    /// <summary>
    /// 政治敏感词配置窗口：启用开关 + 每行一个敏感词。
    /// </summary>
    public class SensitiveWordsForm : Form
    {
        private readonly string _path;
        private SensitiveWordsConfig _cfg;

        private CheckBox chkEnabled;
        private TextBox txtWords;

        public SensitiveWordsForm(string configPath)
        {
            _path = configPath;
            SensitiveWordsConfig.EnsureDefaultConfig(_path);
            try { _cfg = SensitiveWordsConfig.Load(_path); }
            catch (Exception ex)
            {
                MessageBox.Show("读取配置失败：" + ex.Message + "\n保存将以此处的词表覆盖该文件。", "专利工具");
                _cfg = new SensitiveWordsConfig();
            }
            InitializeComponent();
            LoadToUI();
        }

        private void InitializeComponent()
        {
            this.Text = "政治敏感词配置";
            this.Width = 560;
            this.Height = 460;
            this.MinimumSize = new Size(460, 320);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;

            var main = new Panel { Dock = DockStyle.Fill, AutoScroll = true, Padding = new Padding(12) };
            this.Controls.Add(main);

            chkEnabled = new CheckBox { Text = "启用政治敏感词检测", AutoSize = true, Top = 0, Left = 0 };
            main.Controls.Add(chkEnabled);

            var lbl = new Label { Text = "敏感词列表（每行一个，专利文件不应出现这些词）：", AutoSize = true, Top = 30, Left = 0 };
            main.Controls.Add(lbl);

            txtWords = new TextBox
            {
                Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical,
                Top = 56, Left = 0, Width = 500, Height = 280,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };
            main.Controls.Add(txtWords);

            var btnPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft,
                Height = 46, Padding = new Padding(0, 6, 12, 6),
                BackColor = SystemColors.Control
            };
            var btnCancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Width = 80, Height = 28 };
            var btnOk = new Button { Text = "保存", Width = 80, Height = 28 };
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
            // A null word list leaves the text box empty instead of failing.
            if (_cfg.words != null)
                txtWords.Text = string.Join(Environment.NewLine, _cfg.words);
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            var words = new List<string>();
            // Lines are trimmed, blank lines are skipped and duplicates are dropped by exact
            // comparison, so the lines "A", " A" and "B" are saved as A and B.
            foreach (var line in txtWords.Text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var w = line.Trim();
                if (!string.IsNullOrEmpty(w) && !words.Contains(w))
                    words.Add(w);
            }
            _cfg.enabled = chkEnabled.Checked;
            _cfg.words = words;
            // The window closes only once the file is written; a failed save keeps the input.
            try { _cfg.Save(_path); DialogResult = DialogResult.OK; }
            catch (Exception ex) { MessageBox.Show("保存失败：" + ex.Message, "专利工具"); }
        }
    }
}
