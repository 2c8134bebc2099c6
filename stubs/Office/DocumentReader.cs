// Part of the stand-in for Word (see Word.cs): what Documents.Open reads. Each format's text is
// handed over by a served package: .docx by DocumentFormat.OpenXml, .pdf by poppler's pdftotext,
// .doc by catdoc. A file it cannot read throws, as Word's Open does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using WP = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace Microsoft.Office.Interop.Word
{
    internal static class DocumentReader
    {
        public static Document Read(string path)
        {
            if (!File.Exists(path)) throw new FileNotFoundException("找不到文件：" + path);
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".txt": return new Document(File.ReadAllText(path, Encoding.UTF8));
                case ".docx": return ReadDocx(path);
                case ".pdf": return new Document(Run("pdftotext", "-enc UTF-8 \"" + path + "\" -").Replace("\f", "").TrimEnd('\n'));
                case ".doc": return new Document(Run("catdoc", "-d utf-8 -w \"" + path + "\"").TrimEnd('\n'));
                default: throw new NotSupportedException("无法打开此格式：" + path);
            }
        }

        /// <summary>Each w:p a paragraph, empty ones too; a drawing in line becomes an InlineShape
        /// in its paragraph, an anchored one a Shape anchored there.</summary>
        private static Document ReadDocx(string path)
        {
            var paras = new List<W.Paragraph>();
            using (var wd = WordprocessingDocument.Open(path, false))
                paras = wd.MainDocumentPart.Document.Body.Descendants<W.Paragraph>().ToList();
            var doc = new Document(string.Concat(paras.Select(p => string.Concat(p.Descendants<W.Text>().Select(t => t.Text)) + "\r")));
            var ranges = doc.Paragraphs;
            for (int i = 0; i < paras.Count; i++)
            {
                foreach (var d in paras[i].Descendants<W.Drawing>())
                {
                    if (d.Descendants<WP.Anchor>().Any()) doc.Shapes.AddPicture("", Anchor: ranges[i + 1].Range);
                    else doc.InlineShapes.AddPicture("", Range: ranges[i + 1].Range);
                }
            }
            return doc;
        }

        private static string Run(string tool, string args)
        {
            var psi = new ProcessStartInfo(tool, args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            using (var p = Process.Start(psi))
            {
                string err = p.StandardError.ReadToEndAsync().Result;
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new IOException(tool + " 无法读取该文件：" + err.Trim());
                return output;
            }
        }
    }
}
