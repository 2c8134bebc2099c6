// Stand-in for Word, the add-in's host program. It is not Word: a small window that opens one
// document (.docx or .txt; none gives a blank one) into the Word stand-in's ActiveDocument, starts
// the add-in as Word would, shows the ribbon's buttons above the document, the document's text with
// highlighted characters marked, and its comments beside it, refreshed after each command.
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using Word = Microsoft.Office.Interop.Word;

namespace WordHost
{
    public class HostForm : Form
    {
        private readonly Word.Application _app = new Word.Application();
        private readonly IStartup _addIn;
        private readonly RichTextBox _text = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true, HideSelection = false, Font = new Font("WenQuanYi Micro Hei", 11f) };
        private readonly TextBox _comments = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Font = new Font("WenQuanYi Micro Hei", 9f) };

        public HostForm(string path)
        {
            Text = "Word（替身） - " + (path ?? "空白文档");
            Width = 1200;
            Height = 850;
            if (string.IsNullOrEmpty(path)) _app.Documents.Add(); else _app.Documents.Open(FileName: path);

            _addIn = new PatentDocChecker.ThisAddIn(new Microsoft.Office.Tools.Word.ApplicationFactory(_app), null);
            _addIn.Initialize();
            IRibbonExtension[] ribbons = _addIn.CreateRibbonObjects();
            _addIn.FinishInitialization();
            FormClosed += (s, e) => _addIn.OnShutdown();

            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(4) };
            foreach (var button in ribbons.OfType<RibbonBase>().SelectMany(r => r.Tabs).SelectMany(t => t.Groups).SelectMany(g => g.Items))
            {
                var b = new Button { Text = button.Label, AutoSize = true };
                b.Click += (s, e) =>
                {
                    try { button.PerformClick(); }
                    catch (Exception ex) { MessageBox.Show(ex.ToString(), "Word（替身）"); }
                    ShowDocument();
                };
                bar.Controls.Add(b);
            }
            var split = new SplitContainer { Dock = DockStyle.Fill, SplitterDistance = 760 };
            split.Panel1.Controls.Add(_text);
            split.Panel2.Controls.Add(_comments);
            Controls.Add(split);
            Controls.Add(bar);
            _text.SelectionChanged += (s, e) => _app.Selection.SetRange(_text.SelectionStart, _text.SelectionStart + _text.SelectionLength);
            ShowDocument();
        }

        private void ShowDocument()
        {
            Word.Document doc = _app.ActiveDocument;
            if (doc == null) return;
            string text = doc.Content.Text;
            _text.Text = text.Replace('\r', '\n');
            for (int i = 0; i < text.Length; i++)
            {
                // A paragraph mark is not coloured: Mono's RichTextBox throws on a selection that ends a line.
                if (text[i] == '\r' || doc.Range(i, i + 1).HighlightColorIndex == Word.WdColorIndex.wdNoHighlight) continue;
                _text.Select(i, 1);
                _text.SelectionColor = Color.OrangeRed;
                _text.SelectionBackColor = Color.Yellow;
            }
            var sb = new StringBuilder();
            foreach (Word.Comment c in doc.Comments)
                sb.AppendLine("「" + c.Scope.Text + "」" + c.Text.Replace("\n", " ")).AppendLine();
            _comments.Text = "批注（" + doc.Comments.Count + "）" + Environment.NewLine + sb;
            _text.Select(0, 0);
        }

        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new HostForm(args.FirstOrDefault()));
        }
    }
}
