/*
 * Shows the reference-number map as editable text, one "number—name" line per entry sorted by
 * number, and turns the edited text back into a name-to-number map. The OK button parses the text
 * into EditedMap and IgnoredLines before closing. ConfirmWithIgnoredWarning parses the same text
 * box again and asks whether to continue when some lines were rejected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace PatentDocChecker
{
    /// <summary>附图标记映射确认 / 编辑窗口（放大、小界面，防溢出）</summary>
    public class FigureMarkForm : Form
    {
        // 过滤明显不是技术部件名的词
        private static readonly HashSet<string> InvalidPartNames = new HashSet<string>(new[]
        {
            "特征", "在于", "包括", "包含", "具有", "设有", "设置", "连接", "固定", "安装",
            "所述", "该", "此", "其", "一种", "一个", "上述", "所述的", "本公开", "本发明",
            "实用新型", "本实用新型", "权利要求", "实施例", "实施方式", "步骤", "方法",
            "技术", "方案", "装置", "系统", "结构", "部分", "组件"
        });

        private TextBox _txt;
        /// <summary>
        /// Null until ParseEdited runs, which happens on OK or in ConfirmWithIgnoredWarning.
        /// </summary>
        public Dictionary<string, int> EditedMap { get; private set; }

        public FigureMarkForm(Dictionary<string, int> map)
        {
            InitializeComponent(map);
        }

        private void InitializeComponent(Dictionary<string, int> map)
        {
            Text = "附图标记标号 — 确认技术名词";
            Width = 1120;
            Height = 560;
            MinimumSize = new Size(460, 360);
            StartPosition = FormStartPosition.CenterScreen;

            var root = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 3,
                ColumnCount = 1,
                Padding = new Padding(0),
                Margin = new Padding(0)
            };
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 54));
            Controls.Add(root);

            var lbl = new Label
            {
                    Text = "以下为从「附图标记说明」提取的『编号—部件名』（每行一条，格式：编号—部件名，如 1—底座）。\n可直接修改、增删；确认后将在权利要求书与具体实施方式中插入标号。",
                AutoSize = true,
                Dock = DockStyle.Fill,
                Padding = new Padding(12, 12, 12, 8)
            };
            root.Controls.Add(lbl, 0, 0);

            _txt = new TextBox
            {
                Multiline = true,
                ScrollBars = ScrollBars.Vertical,
                Dock = DockStyle.Fill,
                Font = new Font("微软雅黑", 11f),
                Text = BuildText(map),
                AcceptsReturn = true,
                AcceptsTab = false
            };
            root.Controls.Add(_txt, 0, 1);

            var pnl = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.RightToLeft,
                Height = 54,
                Padding = new Padding(0, 6, 12, 6),
                BackColor = Color.FromArgb(238, 238, 238)
            };
            var btnCancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, AutoSize = true, Height = 34 };
            var btnOk = new Button { Text = "确定（插入）", AutoSize = true, Height = 34 };
            btnOk.Click += (s, e) =>
            {
                ParseEdited();
                DialogResult = DialogResult.OK;
            };
            pnl.Controls.Add(btnCancel);
            pnl.Controls.Add(btnOk);
            root.Controls.Add(pnl, 0, 2);

            CancelButton = btnCancel;
            AcceptButton = btnOk;
        }

        /// <summary>
        /// Sorts entries by number, so {"支架":2,"底座":1} becomes "1—底座" then "2—支架", each followed by
        /// a newline.
        /// </summary>
        private static string BuildText(Dictionary<string, int> map)
        {
            var sb = new StringBuilder();
            var sorted = new List<KeyValuePair<string, int>>(map);
            sorted.Sort((a, b) => a.Value.CompareTo(b.Value));
            foreach (var k in sorted)
                sb.AppendLine(k.Value + "—" + k.Key);
            return sb.ToString();
        }

        private void ParseEdited()
        {
            var newMap = new Dictionary<string, int>();
            int ignored = 0;
            // Splitting on both CR and LF with empty entries removed keeps a CRLF pair from
            // yielding a blank line.
            string[] lines = _txt.Text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                string s = line.Trim();
                if (string.IsNullOrEmpty(s)) continue;
                // Unanchored, so the first pair found anywhere in the line is used: "部件 12：底座板"
                // gives 12 and 底座板. Any later pair on the same line is dropped.
                var m = Regex.Match(s, @"(\d{1,3})\s*[—\-:：、]\s*([\u4e00-\u9fff]{1,12})");
                if (!m.Success) { ignored++; continue; }
                string name = m.Groups[2].Value.Trim();
                int num = int.Parse(m.Groups[1].Value);
                // Single-character names and stop words count as ignored, the same rule
                // FigureMarker.FilterValidPartNames applies.
                if (name.Length < 2 || InvalidPartNames.Contains(name)) { ignored++; continue; }
                // A repeated name keeps its first number and is not counted as ignored.
                if (!newMap.ContainsKey(name)) newMap[name] = num;
            }
            this.EditedMap = newMap;
            this.IgnoredLines = ignored;
        }

        public int IgnoredLines { get; private set; }

        /// <summary>若存在被忽略的行，提示用户是否继续</summary>
        public bool ConfirmWithIgnoredWarning()
        {
            ParseEdited();
            if (IgnoredLines > 0)
            {
                var r = MessageBox.Show(
                    string.Format("文本框中有 {0} 行无法识别为有效的「编号—部件名」（如单字、虚词、动词等），将被忽略。\n是否继续插入？",
                        IgnoredLines),
                    "专利工具", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                return r == DialogResult.Yes;
            }
            return true;
        }
    }
}
