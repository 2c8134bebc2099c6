/*
 * Exercises DocTextExtractor.Extract, which returns the text and reports problems through its out
 * string. The .pdf and .doc files are opened through the add-in's Word application and must be
 * closed again afterwards. A .docx is read from its zip entries. A failed read returns null
 * together with an error that names the extension.
 */
using System.IO;
using System.IO.Compression;
using Xunit;

namespace PatentDocChecker.Tests
{
    /// <summary>Files read as OfficeActionForm's import reads them: .pdf and .doc through the Word stand-in, .docx directly.</summary>
    public class ImportTests
    {
        private static string Data(string name) => Path.Combine(System.AppContext.BaseDirectory, "data", name);

        [Theory]
        [InlineData("notice.pdf")]
        [InlineData("notice.doc")]
        public void PdfAndDocAreReadAndClosed(string file)
        {
            // The open-document count is taken first, so the last assertion shows that Extract
            // closes what it opened.
            int open = AddIn.App.Documents.Count;
            string text = DocTextExtractor.Extract(Data(file), out string error);
            Assert.Null(error);
            Assert.Equal(new[] { "审查意见通知书", "权利要求" }, new[] { text.Split('\n')[0].Trim(), text.Split('\n')[1].Substring(0, 4) });
            Assert.Contains("不具备创造性。", text);
            Assert.Equal(open, AddIn.App.Documents.Count);
        }

        [Fact]
        public void DocxWithTabsGivesItsTextWithoutXml()
        {
            // A minimal .docx with only word/document.xml is written here. Neither the tab-stop
            // definition in pPr nor the w:tab run element may add text, so the result is the run
            // texts joined.
            string path = AddIn.WriteFile("tabs.docx", "");
            using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            using (var xml = new StreamWriter(zip.CreateEntry("word/document.xml").Open()))
                xml.Write("<w:document><w:body><w:p><w:pPr><w:tabs><w:tab w:val=\"left\" w:pos=\"420\"/></w:tabs></w:pPr>"
                    + "<w:r><w:t>本发明涉及</w:t></w:r><w:r><w:tab/><w:t xml:space=\"preserve\">夹具。</w:t></w:r></w:p></w:body></w:document>");
            Assert.Equal("本发明涉及夹具。", DocTextExtractor.Extract(path, out _));
        }

        [Fact]
        public void DamagedPdfGivesExtractsError()
        {
            // A file with a PDF header but no valid body must fail with null text rather than
            // throw.
            Assert.Null(DocTextExtractor.Extract(AddIn.WriteFile("damaged.pdf", "%PDF-1.4 broken"), out string error));
            Assert.StartsWith("通过 Word 读取 .pdf 失败：", error);
        }
    }
}
