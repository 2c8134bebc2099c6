using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using Word = Microsoft.Office.Interop.Word;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PatentDocChecker.Tests
{
    /// <summary>
    /// The add-in, started once for the test run as the stand-in Word starts it, with its settings
    /// in a temporary folder. Clicks go through the ribbon's buttons; the windows a click opens
    /// are handed one by one to the test's answers.
    /// </summary>
    internal static class AddIn
    {
        public static readonly Word.Application App = new Word.Application();
        public static readonly string ConfigDir;
        private static readonly List<RibbonButton> Buttons;

        static AddIn()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "pdc-tests-" + Guid.NewGuid().ToString("N")));
            ConfigDir = UserConfigHelper.AppDataDir();
            IStartup addIn = new ThisAddIn(new Microsoft.Office.Tools.Word.ApplicationFactory(App), null);
            addIn.Initialize();
            IRibbonExtension[] ribbons = addIn.CreateRibbonObjects();
            addIn.FinishInitialization();
            Buttons = ribbons.OfType<RibbonBase>().SelectMany(r => r.Tabs).SelectMany(t => t.Groups).SelectMany(g => g.Items).ToList();
        }

        /// <summary>Deletes every settings file, so each starts from its default.</summary>
        public static void ResetConfig()
        {
            foreach (string f in Directory.GetFiles(ConfigDir)) File.Delete(f);
        }

        public static string WriteFile(string name, string text)
        {
            string path = Path.Combine(Path.GetDirectoryName(ConfigDir), name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>Opens text as the active document, through Documents.Open as the host does.</summary>
        public static Word.Document Open(string text) => App.Documents.Open(FileName: WriteFile(Guid.NewGuid().ToString("N") + ".txt", text));

        /// <summary>
        /// Clicks the button; each window that opens goes to the next answer (a window left over
        /// is closed). Returns what each window said: a message box's text, else its title.
        /// </summary>
        public static List<string> Click(string label, params Action<Form>[] answers)
        {
            var shown = new List<string>();
            var queue = new Queue<Action<Form>>(answers);
            var seen = new HashSet<Form>();
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && !seen.Contains(f));
                if (top == null) return;
                seen.Add(top);
                shown.Add(MessageText(top) ?? top.Text);
                // Answered after the tick returns, so a window the answer opens is seen in turn.
                Action<Form> answer = queue.Count > 0 ? queue.Dequeue() : f => f.Close();
                top.BeginInvoke(new Action(() => answer(top)));
            };
            timer.Start();
            try { Buttons.Single(b => b.Label == label).PerformClick(); }
            finally { timer.Dispose(); }
            Xunit.Assert.Empty(queue);
            return shown;
        }

        private static string MessageText(Form f) =>
            f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(f) as string;

        /// <summary>Clicks the button with this text in the window.</summary>
        public static void Press(Form form, string text) => All(form).OfType<Button>().First(b => b.Text.Contains(text)).PerformClick();

        /// <summary>A window's private control by its field name.</summary>
        public static T Get<T>(Form form, string field) =>
            (T)form.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);

        public static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        /// <summary>
        /// The text the comment holding this message is on; for a comment on a point, as many
        /// characters from there as expected has.
        /// </summary>
        public static string CommentOn(Word.Document doc, string message, string expected)
        {
            Word.Range scope = doc.Comments.Cast<Word.Comment>().FirstOrDefault(c => c.Text.Contains(message))?.Scope;
            if (scope == null) return null;
            return scope.Start < scope.End ? scope.Text : doc.Range(scope.Start, scope.Start + expected.Length).Text;
        }
    }
}
