/*
 * Drives the add-in through its ribbon buttons. AddIn.Click presses a button by its label and
 * passes each window that opens, in order, to the next callback, and the returned list lines up
 * with those callbacks. The constructor resets the configuration before each test, because the
 * tests save the rule, sensitive-word and AI settings files.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace PatentDocChecker.Tests
{
    public class RibbonTests
    {
        public RibbonTests() => AddIn.ResetConfig();

        [Theory]
        [InlineData("权利要求书\n1. 一种夹具，包括底座。", "缺少「其特征在于", "一种夹具，包括")]
        [InlineData("权利要求书\n1. 一种夹具，其特征在于，所述压板可转动。", "缺少引用基础", "所述压板可转动")]
        [InlineData("背景技术\n现有夹具结构复杂。", "背景技术未明确指出现有技术的缺陷", "背景技术")]
        [InlineData("本发明涉及约10个零件。", "数值限定使用了「约」", "约1")]
        [InlineData("底座座上设有支架。", "相邻重复字「座座」", "座")]
        [InlineData("附图说明\n图1是主视图。\n具体实施方式\n如图2所示，夹具包括底座。", "引用了附图说明中未记载的图2", "具体实施方式")]
        [InlineData("附图标记说明\n1—底座\n具体实施方式\n夹具包括底座2。", "与附图标记说明中的「1」不一致", "底座2")]
        [InlineData("本方案符合《十四五规划》的要求。", "疑似政策类文件名称", "《十四五规划》")]
        [InlineData("本装置含有敏感词甲。", "疑似政治敏感词", "敏感词甲")]
        [InlineData("本装置的结构需保密。", "含商业秘密/保密用语「保密」", "保密")]
        public void CheckMarksEachCheckersFindingOnItsText(string text, string message, string expected)
        {
            // The sensitive-word file is saved before the check, because the sensitive-word
            // checker reads its words from that file.
            new SensitiveWordsConfig { words = { "敏感词甲" } }.Save(SensitiveWordsConfig.DefaultConfigPath());
            var doc = AddIn.Open(text);
            var shown = AddIn.Click("检查文档", f => f.Close());
            Assert.StartsWith("检查完成，共发现", shown.Single());
            // CommentOn is expected to return the document text that the comment carrying the
            // message is anchored to.
            Assert.Equal(expected, AddIn.CommentOn(doc, message, expected));
        }

        [Fact]
        public void RulesWindowRefusesAKeywordRuleWithoutKeywordsThenSavesIt()
        {
            // This starts at OK so that the assertion proves the refused 确定 reset it to None.
            var afterRefusal = DialogResult.OK;
            var shown = AddIn.Click("规则设置",
                rules => { AddIn.Press(rules, "新增规则"); AddIn.Press(rules, "保存"); },
                edit =>
                {
                    AddIn.Get<TextBox>(edit, "txtName").Text = "禁用词-夹紧";
                    // With txtMatch still empty, the dialog must refuse, show an error box and
                    // stay open.
                    AddIn.Press(edit, "确定");
                    afterRefusal = edit.DialogResult;
                    AddIn.Get<TextBox>(edit, "txtMatch").Text = "夹紧";
                    AddIn.Press(edit, "确定");
                },
                refused => refused.Close(),
                saved => AddIn.Press(saved, "OK"));
            Assert.Contains("匹配内容不能为空", shown[2]);
            Assert.Equal(DialogResult.None, afterRefusal);
            Assert.Contains("已保存规则配置", shown[3]);
            var rule = RuleEngine.Load(RuleEngine.DefaultConfigPath()).rules.Single(r => r.name == "禁用词-夹紧");
            // The match text of a keyword rule is stored as its keyword list.
            Assert.Equal(new[] { "夹紧" }, rule.keywords);
        }

        [Fact]
        public void SensitiveWordsWindowSavesTheWords()
        {
            AddIn.Click("敏感词配置", f =>
            {
                // The duplicate 甲词 must be dropped while the first-seen order is kept.
                AddIn.Get<TextBox>(f, "txtWords").Text = "甲词\n乙词\n甲词";
                AddIn.Press(f, "保存");
            });
            Assert.Equal(new[] { "甲词", "乙词" }, SensitiveWordsConfig.Load(SensitiveWordsConfig.DefaultConfigPath()).words);
            AddIn.ResetConfig();
            // A directory at the file's path makes saving fail. The form then stays open with
            // DialogResult None and shows an error box.
            Directory.CreateDirectory(SensitiveWordsConfig.DefaultConfigPath());
            var afterFailure = DialogResult.OK;
            var shown = AddIn.Click("敏感词配置", f => { AddIn.Press(f, "保存"); afterFailure = f.DialogResult; f.Close(); }, failed => failed.Close());
            Directory.Delete(SensitiveWordsConfig.DefaultConfigPath());
            Assert.Equal(DialogResult.None, afterFailure);
            Assert.StartsWith("保存失败", shown[1]);
        }

        [Fact]
        public void SensitiveWordsViewShowsTheWords()
        {
            new SensitiveWordsConfig { words = { "甲词", "乙词" } }.Save(SensitiveWordsConfig.DefaultConfigPath());
            string view = null;
            AddIn.Click("查看敏感词", f => { view = AddIn.Get<TextBox>(f, "txtView").Text; f.Close(); });
            Assert.Equal(new[] { "甲词", "乙词" }, view.Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries));
            // Truncated JSON makes the view show a read error instead of words.
            File.WriteAllText(SensitiveWordsConfig.DefaultConfigPath(), "{\"words\":[\"甲词\"");
            AddIn.Click("查看敏感词", f => { view = AddIn.Get<TextBox>(f, "txtView").Text; f.Close(); });
            Assert.StartsWith("读取配置失败", view);
        }

        [Fact]
        public void AiConfigWindowSavesTheSettings()
        {
            string firstSkill = null;
            AddIn.Click("AI 配置", f =>
            {
                var grid = AddIn.Get<DataGridView>(f, "dgvSkills");
                // The default first skill is recorded before it is renamed through the grid's
                // editing control.
                firstSkill = grid.Rows[0].Cells[0].Value as string;
                grid.CurrentCell = grid.Rows[0].Cells[0];
                grid.BeginEdit(true);
                grid.EditingControl.Text = "错别字复查";
                AddIn.Get<CheckBox>(f, "chkEnabled").Checked = true;
                // The endpoint is entered with surrounding spaces, which must be trimmed when
                // saved.
                AddIn.Get<TextBox>(f, "txtEndpoint").Text = " http://127.0.0.1:9/v1 ";
                AddIn.Get<TextBox>(f, "txtModel").Text = "m";
                AddIn.Press(f, "保存");
            });
            var cfg = AiConfig.Load(AiConfig.DefaultConfigPath());
            Assert.True(cfg.enabled);
            Assert.Equal("http://127.0.0.1:9/v1", cfg.endpoint);
            Assert.Equal("错别字检查", firstSkill);
            Assert.Contains(cfg.skills, s => s.name == "错别字复查");
        }

        [Fact]
        public void OfficeActionAsksForMaterialFirst()
        {
            // Pressing parse with no material imported or pasted must show a prompt instead of
            // parsing.
            var shown = AddIn.Click("AI 答复", f => { AddIn.Press(f, "解析审查意见"); f.Close(); }, m => m.Close());
            Assert.Contains("请先导入或粘贴至少一类材料", shown[1]);
        }

        [Fact]
        public void PunctuationBecomesFullWidthAndHighlighted()
        {
            // Seven marks are converted: two commas, two parentheses, a semicolon and two quotes.
            // The dot in 3.5 stays.
            var doc = AddIn.Open("底座,支架(1);长3.5mm,\"夹具\"");
            var shown = AddIn.Click("标点转全角", m => m.Close());
            Assert.Equal("底座，支架（1）；长3.5mm，“夹具”\r", doc.Content.Text);
            Assert.Contains("已将 7 处", shown.Single());
            // Offset 2 holds the converted comma and is highlighted. Offset 11 holds the unchanged
            // dot and is not.
            Assert.Equal(Word.WdColorIndex.wdYellow, doc.Range(2, 3).HighlightColorIndex);
            Assert.Equal(Word.WdColorIndex.wdNoHighlight, doc.Range(11, 12).HighlightColorIndex);
        }

        [Fact]
        public void FigureMarksGoIntoClaimsAndEmbodiment()
        {
            // The marks are 1 底座, 2 支撑板 and 10 第一支撑板. 支架 has no mark. 「第一支撑板10」 already carries
            // its number, and the 支撑板 inside it must not get 2. That leaves two insertions, both
            // for 底座.
            var doc = AddIn.Open("附图标记说明：1—底座；2—支撑板；10—第一支撑板\n具体实施方式\n底座上设有支架。\n权利要求书\n1. 一种夹具，其特征在于，包括第一支撑板10和底座。");
            var shown = AddIn.Click("附图标记", dlg => AddIn.Press(dlg, "确定"), m => m.Close());
            Assert.Contains("插入附图标记编号 2 处", shown[1]);
            Assert.DoesNotContain("不一致", shown[1]);
            Assert.Contains("底座1上设有支架。\r", doc.Content.Text);
            int one = doc.Content.Text.IndexOf("底座1上") + 2;
            // Only the inserted digit is highlighted, not the character after it.
            Assert.Equal(Word.WdColorIndex.wdYellow, doc.Range(one, one + 1).HighlightColorIndex);
            Assert.Equal(Word.WdColorIndex.wdNoHighlight, doc.Range(one + 1, one + 2).HighlightColorIndex);
            // In the claims the number goes inside full-width parentheses. In the embodiment it
            // follows the name directly.
            Assert.Contains("包括第一支撑板10和底座（1）。\r", doc.Content.Text);
        }

        [Theory]
        [InlineData("权项改写到发明内容", "发明内容\r本发明涉及夹具。\r\r本发明提供一种夹具，包括底座。\r\r进一步地，如上所述的夹具，其中，可选的是，所述底座为圆形。\r具体实施方式")]
        [InlineData("权项改写到具体实施方式", "具体实施方式\r实施例一。\r\r本发明提供一种夹具，包括底座1。\r\r进一步地，如上所述的夹具，其中，可选的是，所述底座为圆形。\r权利要求书")]
        public void ClaimsAreRewrittenIntoTheSection(string command, string expected)
        {
            // Both claims must be rewritten and appended at the end of the target section,
            // separated by blank paragraphs. 「其特征在于」 is dropped and the dependent claim's
            // reference becomes 「如上所述的夹具」. The mark 「（1）」 is removed in 发明内容 but kept as a plain 1
            // in 具体实施方式.
            var doc = AddIn.Open("发明内容\n本发明涉及夹具。\n具体实施方式\n实施例一。\n权利要求书\n1. 一种夹具，其特征在于，包括底座（1）。\n2. 如权利要求1所述夹具，其特征在于，所述底座为圆形。");
            var shown = AddIn.Click(command, m => m.Close());
            Assert.Contains("已将 2 项权利要求改写", shown.Single());
            Assert.Contains(expected, doc.Content.Text);
        }
    }
}
