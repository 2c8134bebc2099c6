using System.IO;
using Xunit;

namespace PatentDocChecker.Tests
{
    /// <summary>.pdf and .doc read through the Word stand-in, as OfficeActionForm's import reads them.</summary>
    public class ImportTests
    {
        private static string Data(string name) => Path.Combine(System.AppContext.BaseDirectory, "data", name);

        [Theory]
        [InlineData("notice.pdf")]
        [InlineData("notice.doc")]
        public void PdfAndDocAreReadAndClosed(string file)
        {
            int open = AddIn.App.Documents.Count;
            string text = DocTextExtractor.Extract(Data(file), out string error);
            Assert.Null(error);
            Assert.Equal(new[] { "审查意见通知书", "权利要求" }, new[] { text.Split('\n')[0].Trim(), text.Split('\n')[1].Substring(0, 4) });
            Assert.Contains("不具备创造性。", text);
            Assert.Equal(open, AddIn.App.Documents.Count);
        }

        [Fact]
        public void DamagedPdfGivesExtractsError()
        {
            Assert.Null(DocTextExtractor.Extract(AddIn.WriteFile("damaged.pdf", "%PDF-1.4 broken"), out string error));
            Assert.StartsWith("通过 Word 读取 .pdf 失败：", error);
        }
    }
}
