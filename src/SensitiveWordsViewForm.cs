/*
 * Read-only window that shows the sensitive-word list from a configuration file, with a button to
 * open the file externally. The constructor makes sure a default file exists before building the
 * controls and loading the view.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace PatentDocChecker
{
    /// <summary>只读查看政治敏感词配置文件。</summary>
    public class SensitiveWordsViewForm : Form
    {
        private readonly string _path;
        private Label lblPath;
        private TextBox txtView;

        public SensitiveWordsViewForm(string configPath)
        {
            _path = configPath;
            SensitiveWordsConfig.EnsureDefaultConfig(_path);
            InitializeComponent();
            LoadView();
        }

        private void InitializeComponent()
        {
            Text = "查看政治敏感词配置";
            Width = 560;
            Height = 460;
            MinimumSize = new Size(460, 320);
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;

            lblPath = new Label
            {
                Text = "配置文件：",
                Top = 12,
                Left = 12,
                Width = 520,
                Height = 40,
                AutoSize = false
            };
            Controls.Add(lblPath);

            txtView = new TextBox
            {
                Top = 60,
                Left = 12,
                Width = 520,
                Height = 312,
                Multiline = true,
                ScrollBars = ScrollBars.Vertical,
                ReadOnly = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                BackColor = Color.White
            };
            Controls.Add(txtView);

            var panel = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.RightToLeft,
                Height = 46,
                Padding = new Padding(0, 6, 12, 6),
                BackColor = Color.FromArgb(238, 238, 238)
            };
            var btnClose = new Button
            {
                Text = "关闭",
                DialogResult = DialogResult.Cancel,
                Width = 90,
                Height = 28
            };
            var btnOpen = new Button
            {
                Text = "用记事本打开文件",
                Width = 150,
                Height = 28
            };
            btnOpen.Click += BtnOpen_Click;
            panel.Controls.Add(btnClose);
            panel.Controls.Add(btnOpen);
            Controls.Add(panel);
            CancelButton = btnClose;
        }

        /// <summary>
        /// Shows one word per line only when the config is enabled and has words; otherwise it
        /// shows a placeholder. Load errors appear in the text box rather than in a dialog.
        /// </summary>
        private void LoadView()
        {
            lblPath.Text = "配置文件：" + _path;
            try
            {
                var c = SensitiveWordsConfig.Load(_path);
                if (c != null && c.enabled && c.words != null && c.words.Count > 0)
                {
                    txtView.Text = string.Join(Environment.NewLine, c.words);
                    return;
                }

                txtView.Text = "（敏感词检测未启用，或词表为空）";
            }
            catch (Exception ex)
            {
                txtView.Text = "读取配置失败：" + ex.Message;
            }
        }

        private void BtnOpen_Click(object sender, EventArgs e)
        {
            try
            {
                // UseShellExecute opens the path with whatever program the system associates with
                // its file type.
                Process.Start(new ProcessStartInfo(_path) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show("打开文件失败：" + ex.Message, "专利工具");
            }
        }
    }
}
