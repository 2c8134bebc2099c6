/*
 * Runs each document checker over plain text in which every newline starts a paragraph, then
 * asserts which message fragments appear or stay absent. The constructor resets the add-in
 * configuration before each test, because several tests write the policy, sensitive-word and rule
 * files that the checkers read. Parse, Check and Messages chain into one another, so a test can
 * assert on whole findings or on their messages alone.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace PatentDocChecker.Tests
{
    /// <summary>The rules the document check rests on, through each checker's Check.</summary>
    public class CheckerTests
    {
        public CheckerTests() => AddIn.ResetConfig();

        private static DocumentParser Parse(string text) => new DocumentParser(new Word.Document(text));

        private static List<Finding> Check(IDocumentChecker checker, string text) => checker.Check(Parse(text));

        private static List<string> Messages(IDocumentChecker checker, string text) => Check(checker, text).Select(f => f.Message).ToList();

        /// <summary>
        /// Each part passes when at least one message contains it, and one message may satisfy
        /// several parts. Extra findings never fail a test, so the negative cases use
        /// Assert.DoesNotContain.
        /// </summary>
        private static void AssertHas(List<string> messages, params string[] parts)
        {
            foreach (string part in parts) Assert.Contains(messages, m => m.Contains(part));
        }

        [Fact]
        public void ClaimNumberingAndIndependentClaimForm()
        {
            // Claim 1 lacks 「其特征在于」, does not start with 「一种」 and ends without a full stop.
            // Numbering jumps from 1 to 3, and claim 3 names 「夹紧装置及系统」, which is expected to count
            // as two subjects.
            var m = Messages(new ClaimChecker(), "权利要求书\n1. 夹具，包括底座\n3. 一种夹紧装置及系统，其特征在于，包括底座。");
            AssertHas(m, "第 1 项（独立权项）缺少「其特征在于", "第 1 项（独立权项）建议以「一种…」开头", "第 1 项结尾应以句号",
                "期望第 2 项，实际为第 3 项", "第 3 项（独立权项）疑似包含两个主题");
        }

        [Fact]
        public void ClaimNumberStylesThatDifferGiveAHint()
        {
            // Claim 1 is numbered 「1.」 and claim 2 is numbered 「2、」, and this mix is expected to
            // produce the formatting hint.
            AssertHas(Messages(new ClaimChecker(), "权利要求书\n1. 一种夹具，其特征在于，包括底座。\n2、根据权利要求1所述的夹具，其特征在于，还包括支架。"),
                "权项编号书写格式不统一");
        }

        [Fact]
        public void ClaimReferences()
        {
            // Claim 2 cites itself and claim 3 cites the later claim 4. Claim 4 cites two claims
            // with 「或」, so it is multiple dependent. Claim 5, also multiple dependent, cites claim
            // 4. Claim 6 joins its citations with 「和」. Claim 7 cites a claim 9 that does not
            // exist. Claim 8 writes 「5和6」 without repeating 「权利要求」, yet both numbers must still be
            // read, because both of its findings depend on it.
            var m = Messages(new ClaimChecker(), "权利要求书\n1. 一种夹具，其特征在于，包括底座。\n" +
                "2. 根据权利要求2所述的夹具，其特征在于，还包括支架。\n3. 根据权利要求4所述的夹具，其特征在于，还包括压板。\n" +
                "4. 根据权利要求1或权利要求2所述的夹具，其特征在于，还包括螺钉。\n5. 根据权利要求4或权利要求1所述的夹具，其特征在于，还包括垫片。\n" +
                "6. 根据权利要求1和权利要求2所述的夹具，其特征在于，还包括弹簧。\n7. 根据权利要求9所述的夹具，其特征在于，还包括手柄。\n" +
                "8. 根据权利要求5和6所述的夹具，其特征在于，还包括销。");
            AssertHas(m, "第 2 项引用了自身", "第 3 项引用了在后的第 4 项", "第 5 项为多项从属权项，不得引用另一项多项从属权项（第 4 项）",
                "第 6 项为多项从属权项，引用之间应使用「或」", "第 7 项引用了不存在的第 9 项",
                "第 8 项为多项从属权项，不得引用另一项多项从属权项（第 5 项）", "第 8 项为多项从属权项，引用之间应使用「或」");
        }

        [Fact]
        public void ClaimWording()
        {
            var m = Messages(new ClaimChecker(), "本实用新型涉及夹具。\n权利要求书\n1. 一种夹具，其特征在于，包括底座，如图1所示。\n" +
                "2. 根据权利要求1所述的夹具，其特征在于，包括所述底座，以及所述弹簧。\n3. 根据权利要求1所述的夹具，其特征在于，采用冲压步骤制成。\n" +
                "4. 根据权利要求1所述的夹具，其特征在于，包括以下部件：支架和压板。");
            // Claim 1's 「如图1所示」 counts as a figure reference. 「所述弹簧」 has nothing earlier to refer
            // back to. 「步骤」 in claim 3 triggers the method check.
            AssertHas(m, "第 1 项疑似引用了说明书或附图", "第 2 项中「所述弹簧」缺少引用基础", "第 3 项疑似包含方法/步骤限定");
            // 底座 is introduced in claim 1, which claim 2 cites, so 「所述底座」 must not be reported.
            // Claim 4's list after 「以下部件：」 must not count as a method.
            Assert.DoesNotContain(m, x => x.Contains("所述底座") || x.Contains("第 4 项疑似包含方法"));
        }

        [Fact]
        public void StructureSectionsOrderAndContent()
        {
            // 背景技术 comes before 技术领域, and 发明内容 is missing. 「图1主视图。」 has nothing between the figure
            // number and its name. 「略。」 is too little text for 具体实施方式.
            var m = Messages(new StructureChecker(), "背景技术\n现有夹具存在松动的问题。\n技术领域\n本发明涉及夹具。\n附图说明\n图1主视图。\n具体实施方式\n略。");
            AssertHas(m, "「背景技术」章节顺序异常", "缺少「发明内容」章节", "附图说明格式不规范：「图1主视图。」", "「具体实施方式」内容偏少");
        }

        [Fact]
        public void StructureAbstractAndName()
        {
            // 301 copies of one character push the abstract past its length limit and leave it
            // without a final full stop. The name on the line after 说明书 is long and contains 「最佳」.
            var m = Messages(new StructureChecker(), "说明书\n一种最佳的带有自动定位功能和快速夹紧功能的多工位数控机床用液压夹具\n说明书摘要\n" + new string('字', 301));
            AssertHas(m, "摘要字数过多（约 301 字", "摘要结尾未以句号", "名称过长", "名称含宣传性/评价性用语「最佳」");
            // The 本实用新型 paragraph makes the document a utility model, so a name containing 方法 is
            // flagged.
            AssertHas(Messages(new StructureChecker(), "说明书\n一种夹具的制造方法\n本实用新型涉及夹具。"), "实用新型名称含「方法/工艺/步骤」");
        }

        [Fact]
        public void StructureMixedPunctuationAndNumerals()
        {
            // The half-width comma sits among full-width punctuation, and 「两个」 uses a Chinese
            // numeral while 「3个」 uses an Arabic one.
            AssertHas(Messages(new StructureChecker(), "技术领域\n本发明涉及两个夹具,尤其是台钳。\n设有3个支架。"), "全角/半角标点混用", "全文数字用法不统一");
        }

        [Fact]
        public void TerminologySelfReferenceAndVagueNumbers()
        {
            var f = Check(new TerminologyChecker(), "本发明涉及夹具。\n本实用新型大约需要本实用装置。");
            var mixed = f.Where(x => x.Message.Contains("自称应当统一")).Select(x => (x.ParagraphIndex, x.Start, x.Length)).ToList();
            // Paragraph indexes start at 1 and offsets are counted within each paragraph. The
            // expected marks are 「本发明」 at 0 with length 3 in paragraph 1, and 「实用新型」 at 1 with
            // length 4 in paragraph 2.
            Assert.Equal(new[] { (1, 0, 3), (2, 1, 4) }, mixed);
            AssertHas(f.Select(x => x.Message).ToList(), "使用了「大约」", "「本实用」后未接「新型」");
            // 「本实用」 occurs twice in paragraph 2, but only 「本实用装置」 lacks 「新型」, so there must be
            // exactly one such finding.
            Assert.Single(f, x => x.Message.Contains("「本实用」后未接"));
        }

        [Fact]
        public void TerminologyNames()
        {
            // The first paragraph is the name. Claim 1's subject 「专利夹具」 both contains the
            // redundant word and differs from that name.
            var m = Messages(new TerminologyChecker(), "一种台钳装置\n权利要求书\n1. 一种专利夹具，其特征在于，包括底座。");
            AssertHas(m, "名称疑似含冗余词「专利」", "名称「一种台钳装置」与权项主题「专利夹具」可能不一致");
        }

        [Fact]
        public void TypoRepeatsMapConjunctionsAndBuzzwords()
        {
            var f = Check(new TypoChecker(), "充电电压为5伏，夹具夹具的其它部件与和最佳。");
            var m = f.Select(x => x.Message).ToList();
            AssertHas(m, "相邻重复词「夹具夹具」", "疑似错别字「其它」", "连接词相邻错用「与和」", "含宣传/评价性用语「最佳」");
            // 「电电」 straddles 「充电」 and 「电压」, so it must not be reported as a repeat, while 「夹具夹具」
            // is.
            Assert.DoesNotContain(m, x => x.Contains("电电"));
        }

        [Fact]
        public void FiguresDescribedButNotReferencedAndNumberingOfDrawings()
        {
            // Figure 1 is described but only figure 2 is cited in 具体实施方式. The drawings section
            // lists 图1 and 图3, so 图2 is missing there.
            var m = Messages(new FigureRefChecker(), "附图说明\n图1是主视图。\n图2是俯视图。\n具体实施方式\n如图2所示。\n说明书附图\n图1\n图3");
            AssertHas(m, "附图说明记载的图1在「具体实施方式」中未被引用", "「说明书附图」的图号不连续，缺少图2");
        }

        [Fact]
        public void FiguresCountPicturesInlineAndFloating()
        {
            // The data file copied next to the test binaries must produce exactly this single
            // finding and nothing else.
            var doc = AddIn.App.Documents.Open(FileName: Path.Combine(System.AppContext.BaseDirectory, "data", "drawings.docx"));
            var m = new FigureRefChecker().Check(new DocumentParser(doc)).Select(x => x.Message).ToList();
            Assert.Equal(new[] { "附图说明记载的图3在「说明书附图」中未找到" }, m);
            doc = new Word.Document("附图说明\n图1是主视图。\n图2是俯视图。\n说明书附图\n图1\n图2");
            // One picture is added at paragraph 5 (「图1」), so two figure labels face one picture.
            doc.InlineShapes.AddPicture("", Range: doc.Paragraphs[5].Range);
            AssertHas(new FigureRefChecker().Check(new DocumentParser(doc)).Select(x => x.Message).ToList(), "文字图号数量（2）与图片数量（1）不一致");
        }

        [Fact]
        public void PartNumbersDisagreeingButNotInsideALongerName()
        {
            // 「底座板2」 matches 「2—底座板」 and must not be read as 底座 followed by a number. 「第一支撑板10」
            // matches mark 10 rather than 支撑板 (3). Only 「底座3」 disagrees with mark 1.
            var f = Check(new PartNumberChecker(), "附图标记说明\n1—底座\n2—底座板\n3—支撑板\n10—第一支撑板\n具体实施方式\n底座板2固定在底座3上，第一支撑板10固定。");
            Assert.Equal("部件名「底座」后的编号「3」与附图标记说明中的「1」不一致。", f.Single().Message);
        }

        [Fact]
        public void PolicyTitlesBySuffixAndExactWordOnce()
        {
            var f = Check(new PolicyFileChecker(), "依据《十四五规划》及十四五规划实施。");
            // 「《十四五规划》」 spans offsets 2 to 8 (length 7) and is found through its bracketed title.
            // The bare 「十四五规划」 at offset 10 (length 5) is found as an exact word. The copy inside
            // the brackets is not reported a second time.
            Assert.Equal(new[] { (2, 7), (10, 5) }, f.Select(x => (x.Start, x.Length)).ToArray());
        }

        [Fact]
        public void PolicyAndSensitiveWordsDisabled()
        {
            // Both configurations are disabled, so neither checker may report anything even though
            // the text matches.
            File.WriteAllText(PolicyFileConfig.DefaultConfigPath(), "{\"enabled\":false,\"severity\":\"警告\",\"exactWords\":[\"十四五规划\"],\"suffixes\":[]}");
            new SensitiveWordsConfig { enabled = false, words = { "敏感词甲" } }.Save(SensitiveWordsConfig.DefaultConfigPath());
            Assert.Empty(Check(new PolicyFileChecker(), "十四五规划"));
            Assert.Empty(Check(new SensitiveWordChecker(), "敏感词甲"));
            // Truncated JSON makes loading fail, and the failure itself becomes a finding.
            File.WriteAllText(SensitiveWordsConfig.DefaultConfigPath(), "{\"words\":[\"敏感词甲\"");
            AssertHas(Messages(new SensitiveWordChecker(), "敏感词甲"), "敏感词配置文件读取失败");
        }

        /// <summary>
        /// The message's {0} is filled with the matched text. With no keywords the list is null,
        /// and a keyword rule then matches on its pattern, as 「支架」 shows below.
        /// </summary>
        private static RuleEngine.Rule Rule(string type, string pattern, params string[] keywords) =>
            new RuleEngine.Rule { id = type + pattern, name = "r", type = type, enabled = true, pattern = pattern, keywords = keywords.Length > 0 ? keywords.ToList() : null, message = "命中「{0}」" };

        [Fact]
        public void RuleKindsScopeAndInvalidRegex()
        {
            var claimsOnly = Rule("keyword", null, "夹紧");
            claimsOnly.scope = "claims";
            var config = new RuleEngine.RuleConfig { rules = new List<RuleEngine.Rule>
            {
                Rule("keyword", null, "底座"), Rule("keyword", "支架"), Rule("regex", "压板\\d+"), Rule("regex", "(未闭合"), claimsOnly,
                new RuleEngine.Rule { id = "braces", name = "r", type = "keyword", enabled = true, pattern = "用于", message = "「{0}」后缺{宾语}" }
            } };
            // Paragraph 1 gives 底座, 支架 and 「压板12」 through the regex. 「(未闭合」 is not a valid regex
            // and adds nothing without throwing. The claims-only 夹紧 in paragraph 1 is out of
            // scope, so it is found only in paragraph 3. The literal 「{宾语}」 must survive
            // formatting.
            var f = new RuleEngine().Check(Parse("夹紧底座支架压板12\n权利要求书\n1. 一种夹具，用于夹紧。"), config);
            Assert.Equal(new[] { "命中「底座」", "命中「支架」", "命中「压板12」", "命中「夹紧」", "「用于」后缺{宾语}" }, f.Select(x => x.Message).ToArray());
            Assert.Equal(3, f[3].ParagraphIndex);
        }

        [Fact]
        public void BuiltInRulesAreMergedIntoTheUserFile()
        {
            string path = RuleEngine.DefaultConfigPath();
            RuleEngine.Save(path, new RuleEngine.RuleConfig { rules = new List<RuleEngine.Rule> { Rule("keyword", "自定义词") } });
            RuleEngine.Load(path);
            // The first Load is expected to merge built-in rules such as kw_pat_secret into the
            // saved file next to the custom rule, and the second reads that file back.
            var saved = RuleEngine.Load(path).rules.Select(r => r.id).ToList();
            Assert.Contains("keyword自定义词", saved);
            Assert.Contains("kw_pat_secret", saved);
            File.WriteAllText(path, "{\"rules\":[");
            RuleEngine.Load(path);
            // A file that fails to parse must be left byte for byte as it was, not overwritten by
            // the merge.
            Assert.Equal("{\"rules\":[", File.ReadAllText(path));
        }

        [Fact]
        public void ExclusionsDropOnlyFindingsInsideThem()
        {
            var parser = Parse("本装置绝对可靠，绝对值为3。");
            var f = new List<Finding>
            {
                new Finding { ParagraphIndex = 1, Start = 3, Length = 2 },
                new Finding { ParagraphIndex = 1, Start = 8, Length = 2 }
            };
            // The finding at 3 (length 2) covers 「绝对」 in 「绝对可靠」 and is kept. The one at 8 lies
            // inside 「绝对值」 (offsets 8 to 10) and is dropped.
            Assert.Equal(new[] { 3 }, RuleEngine.ApplyExclusions(parser, f, new List<string> { "绝对值" }).Select(x => x.Start));
        }
    }
}
