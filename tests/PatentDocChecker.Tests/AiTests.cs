using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace PatentDocChecker.Tests
{
    /// <summary>The AI commands against the stand-in chat server on a free loopback port.</summary>
    public class AiTests
    {
        private static readonly string Endpoint;
        private static readonly ChatServer.Server Server;

        static AiTests()
        {
            // Binding port 0 makes the system choose an unused port; the probe is stopped so the
            // chat server can bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new ChatServer.Server(port);
            Endpoint = "http://127.0.0.1:" + port + "/v1";
        }

        private static void UseAi(bool enabled, string endpoint)
        {
            // Every settings file is deleted first, so any setting not written here falls back to
            // its default.
            AddIn.ResetConfig();
            new AiConfig { enabled = enabled, endpoint = endpoint, model = "m" }.Save(AiConfig.DefaultConfigPath());
            new SensitiveWordsConfig { words = { "敏感词甲" } }.Save(SensitiveWordsConfig.DefaultConfigPath());
        }

        [Fact]
        public void CheckAddsTheAiFindingsOnTheirQuote()
        {
            UseAi(true, Endpoint);
            var doc = AddIn.Open("技术领域\n本装置含有敏感词甲。");
            AddIn.Click("检查文档", m => m.Close());
            Assert.Equal("敏感词甲", AddIn.CommentOn(doc, "【错误·AI检查】", "敏感词甲"));
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void AiOffOrWithoutEndpointMakesNoCall(bool enabled, bool withEndpoint)
        {
            UseAi(enabled, withEndpoint ? Endpoint : "");
            // The count is compared with a snapshot rather than zero because the server is shared
            // with the other tests.
            int before = Server.Requests;
            Assert.Empty(new AiChecker().Check(new DocumentParser(new Word.Document("本装置含有敏感词甲。"))));
            Assert.Equal(before, Server.Requests);
        }

        private static void PickSkill(Form picker, string skill)
        {
            // Selecting the item in the picker's private list and pressing its confirm button
            // stands in for a user's choice.
            AddIn.Get<ListBox>(picker, "_lst").SelectedItem = skill;
            AddIn.Press(picker, "确定");
        }

        [Fact]
        public void SpecSkillWritesBothSections()
        {
            UseAi(true, Endpoint);
            var doc = AddIn.Open("权利要求书\n1. 一种夹具，其特征在于，包括底座。\n2. 根据权利要求1所述的夹具，其特征在于，所述底座为圆形。");
            // "权利要求书\r" is 6 characters, so the selection starts at the first claim; End - 1
            // leaves out the final paragraph mark.
            AddIn.App.Selection.SetRange(6, doc.Content.End - 1);
            AddIn.Click("AI 技能", p => PickSkill(p, "说明书补写"), preview => AddIn.Press(preview, "确定"));
            Assert.Contains("\r发明内容\r1. 一种夹具，其特征在于，包括底座。\r", doc.Content.Text);
            Assert.Contains("\r具体实施方式\r2. 根据权利要求1所述的夹具，其特征在于，所述底座为圆形。\r", doc.Content.Text);
        }

        [Fact]
        public void OtherSkillWritesAfterTheSelectionAndNeedsOne()
        {
            UseAi(true, Endpoint);
            var doc = AddIn.Open("技术领域\n一种夹具，包括底座。\n背景技术");
            // "技术领域\r" is 5 characters, so this is an empty selection at the start of the second
            // paragraph, which the command refuses.
            AddIn.App.Selection.SetRange(5, 5);
            Assert.Contains("请先在文档中选中", AddIn.Click("AI 技能", m => m.Close()).Single());
            // 5 to 15 covers the 10 characters of "一种夹具，包括底座。" without its paragraph mark.
            AddIn.App.Selection.SetRange(5, 15);
            var afterRefusal = DialogResult.OK;
            // Pressing confirm with no skill chosen opens the refusal box as the second window and
            // leaves the picker open with DialogResult.None; only then is a skill picked.
            var shown = AddIn.Click("AI 技能",
                p => { AddIn.Press(p, "确定"); afterRefusal = p.DialogResult; PickSkill(p, "权项润色"); },
                refused => refused.Close(),
                preview => AddIn.Press(preview, "确定"));
            Assert.Equal(("请先选择一个技能。", DialogResult.None), (shown[1], afterRefusal));
            Assert.Equal("技术领域\r一种夹具，包括底座。\r一种夹具，包括底座。\r\r背景技术\r", doc.Content.Text);
        }

        [Fact]
        public void SpecResultSplitsWithTheEmbodimentMarkerFirst()
        {
            // The markers come in reverse order, so the split must go by marker and not by
            // position.
            AiWriteHelper.ParseSpecResult("【具体实施方式】\n底座为圆形。\n【发明内容】\n本发明公开了一种夹具。", out string invention, out string embodiment);
            Assert.Equal(("本发明公开了一种夹具。", "底座为圆形。"), (invention, embodiment));
        }

        [Fact]
        public void ModeWithoutASkillIsSentAsTheTask()
        {
            UseAi(true, Endpoint);
            Assert.Equal("区别特征对照\n\n材料", new AiWriter().Assist("区别特征对照", "材料"));
        }

        /// <summary>
        /// ImportFiles is private, so it is invoked by reflection with three files written beside
        /// the settings folder: a notice, a prior-art text and a specification.
        /// </summary>
        private static void Import(Form form) =>
            typeof(OfficeActionForm).GetMethod("ImportFiles", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(form, new object[] { new[]
                {
                    AddIn.WriteFile("a.txt", "审查意见通知书\n审查员认为，根据专利法第22条第3款，权利要求1不具备创造性。"),
                    AddIn.WriteFile("b.txt", "公开号：CN100000A\n专利号：ZL200000000000.0\n本发明公开了一种现有技术的夹具。"),
                    AddIn.WriteFile("c.txt", "说明书\n技术领域\n本发明涉及一种夹具。")
                } });

        [Theory]
        [InlineData(true, "AI 已识别：通知书 1 份、五书 1 份、对比文件 1 份。")]
        [InlineData(false, "按文件名/内容规则识别：通知书 1 份、五书 2 份、对比文件 0 份。")]
        public void ImportClassifiesByAiElseByHeuristic(bool ai, string status)
        {
            UseAi(ai, Endpoint);
            string shown = null, prior = null;
            AddIn.Click("AI 答复", f =>
            {
                Import(f);
                shown = AddIn.Get<Label>(f, "lblStatus").Text;
                prior = AddIn.Get<TextBox>(f, "txtPrior").Text;
                f.Close();
            });
            Assert.Equal(status, shown);
            // The prior-art box carries b.txt's source tag only when the AI classified it as a
            // reference.
            Assert.Equal(ai, prior.Contains("【来源：b.txt】"));
        }

        [Fact]
        public void OfficeActionButtonInsertsItsSection()
        {
            UseAi(true, Endpoint);
            var doc = AddIn.Open("技术领域\n本发明涉及一种夹具。");
            // Three windows open in turn: the reply form, the preview, which is confirmed, and a
            // closing message whose text is shown[2].
            var shown = AddIn.Click("AI 答复",
                f => { Import(f); AddIn.Press(f, "对比文件解读"); f.Close(); },
                preview => AddIn.Press(preview, "确定"),
                done => done.Close());
            Assert.Contains("已生成并插入到文档章节「对比文件解读」", shown[2]);
            Assert.Contains("\r对比文件解读\r【审查意见通知书】\r【来源：a.txt】\r审查意见通知书\r", doc.Content.Text);
        }
    }
}
