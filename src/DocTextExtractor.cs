/*
 * Turns a file on disk into plain text, choosing a reader by the lower-cased extension. .txt is
 * decoded as strict UTF-8 with a code-page fallback, .docx is unzipped and its main XML is scanned
 * with regular expressions, and .doc or .pdf are opened read-only in the host Word application.
 * Failures come back as a null result plus a user-facing message in error, not as an exception, so
 * callers only test for null.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace PatentDocChecker
{
    /// <summary>
    /// 从本地文件中提取纯文本：txt / docx 直接读取；doc / pdf 通过 Word 自动化读取。
    /// 注意：TIF（扫描件）为图片格式，无法直接取出文字，需 OCR；本类会明确提示。
    /// </summary>
    public static class DocTextExtractor
    {
        /// <summary>
        /// Returns the text with error left null on success, or null with a message. An empty
        /// string still counts as success, as for a .docx with no word/document.xml. Because the
        /// extension is lower-cased first, "SCAN.TIFF" gets the OCR message just as "scan.tiff"
        /// does.
        /// </summary>
        public static string Extract(string path, out string error)
        {
            error = null;
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                error = "文件不存在。";
                return null;
            }

            string ext = Path.GetExtension(path).ToLowerInvariant();
            try
            {
                if (ext == ".txt")
                {
                    return ReadTextFile(path);
                }
                if (ext == ".docx")
                {
                    return ReadDocx(path);
                }
                if (ext == ".doc" || ext == ".pdf")
                {
                    return ReadViaWord(path, ext, out error);
                }
                if (ext == ".tif" || ext == ".tiff")
                {
                    error = "TIF/扫描件为图片，需要 OCR 才能提取文字。当前版本请直接粘贴文字内容，或将扫描件识别为可搜索 PDF / 文本后导入。";
                    return null;
                }

                error = "不支持的文件格式：" + ext + "。请使用 pdf/doc/docx/tif/txt，或直接粘贴文本。";
                return null;
            }
            catch (Exception ex)
            {
                // Catches what the .txt and .docx readers throw, such as I/O errors or a damaged
                // zip archive.
                error = "读取文件失败：" + ex.Message + "。您也可以直接粘贴文本内容。";
                return null;
            }
        }

        private static string ReadTextFile(string path)
        {
            try
            {
                // Strict UTF-8 throws on invalid bytes, so a file in the local code page (such as
                // GBK) falls back to it.
                return File.ReadAllText(path, new UTF8Encoding(false, true));
            }
            catch
            {
                return File.ReadAllText(path, Encoding.Default);
            }
        }

        private static string ReadDocx(string path)
        {
            using (FileStream fs = File.OpenRead(path))
            using (ZipArchive zip = new ZipArchive(fs, ZipArchiveMode.Read))
            {
                ZipArchiveEntry entry = zip.GetEntry("word/document.xml");
                if (entry == null)
                {
                    return "";
                }
                using (Stream s = entry.Open())
                using (StreamReader reader = new StreamReader(s, Encoding.UTF8))
                {
                    string xml = reader.ReadToEnd();
                    StringBuilder sb = new StringBuilder();
                    // A paragraph starts with <w:p followed by a space or >, so tags like <w:pPr>
                    // and <w:proofErr> are not taken as paragraphs. The lazy match ends at the
                    // first </w:p>.
                    foreach (Match pm in Regex.Matches(xml, "<w:p[ >].*?</w:p>", RegexOptions.Singleline))
                    {
                        string p = pm.Value;
                        StringBuilder line = new StringBuilder();
                        // Matches <w:t> and <w:t xml:space="preserve"> but not <w:tab/> or
                        // <w:tbl>. Runs join with no separator, so <w:t>A</w:t><w:t
                        // xml:space="preserve"> &amp; B</w:t> becomes the line "A & B".
                        foreach (Match tm in Regex.Matches(p, "<w:t(?:\\s[^>]*)?>(.*?)</w:t>", RegexOptions.Singleline))
                        {
                            // Entities such as &amp; and &lt; in the XML text are decoded back to
                            // characters.
                            line.Append(WebUtility.HtmlDecode(tm.Groups[1].Value));
                        }
                        // Paragraphs with no text runs, such as empty lines, add no line.
                        if (line.Length > 0)
                        {
                            sb.AppendLine(line.ToString());
                        }
                    }
                    return sb.ToString().Trim();
                }
            }
        }

        private static string ReadViaWord(string path, string ext, out string error)
        {
            error = null;
            // Uses the Word instance hosting the add-in, so this path only works inside Word.
            // Whether a .pdf opens depends on Word's own PDF support; the document is opened
            // read-only and without a window.
            Microsoft.Office.Interop.Word.Application app = Globals.ThisAddIn.Application;
            Microsoft.Office.Interop.Word.Document doc = null;
            try
            {
                doc = app.Documents.Open(
                    FileName: path,
                    ReadOnly: true,
                    Visible: false);
                StringBuilder sb = new StringBuilder();
                foreach (Microsoft.Office.Interop.Word.Paragraph p in doc.Paragraphs)
                {
                    // Range.Text ends with Word's paragraph mark, which Trim removes along with
                    // surrounding spaces; whitespace-only paragraphs are dropped.
                    string t = p.Range.Text;
                    if (!string.IsNullOrWhiteSpace(t))
                    {
                        sb.AppendLine(t.Trim());
                    }
                }
                error = null;
                return sb.ToString().Trim();
            }
            catch (Exception ex)
            {
                error = "通过 Word 读取 " + ext + " 失败：" + ex.Message + "。请直接粘贴文本，或另存为 .docx/.txt 后导入。";
                return null;
            }
            finally
            {
                // The cast to _Document selects the Close method rather than the event of the same
                // name. Errors while closing are swallowed so they cannot replace the text or
                // message already produced.
                if (doc != null)
                {
                    try
                    {
                        ((Microsoft.Office.Interop.Word._Document)doc).Close(SaveChanges: Microsoft.Office.Interop.Word.WdSaveOptions.wdDoNotSaveChanges);
                    }
                    catch { }
                }
            }
        }
    }
}
