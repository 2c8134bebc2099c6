/*
 * Reads every paragraph of a Word document once, in the constructor, into ParsedParagraph records
 * with 1-based indexes, a text without the trailing paragraph mark and a text without any
 * whitespace. Heading tests compare the whitespace-free text against a fixed set of section names.
 * ParseClaims scans the paragraphs between the first claims heading and the next such heading. It
 * starts a new ClaimEntry at each numbered paragraph and appends unnumbered ones to it. The
 * document type is chosen from phrases seen anywhere in the text.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Word = Microsoft.Office.Interop.Word;

namespace PatentDocChecker
{
    /// <summary>把 Word 文档解析为段落列表，并识别章节标题、权利要求与专利类型。</summary>
    public class DocumentParser
    {
        /// <summary>
        /// A paragraph counts as a heading only when its whole NormText equals one of these names;
        /// any of them also ends the claim scan.
        /// </summary>
        private static readonly HashSet<string> MajorSections = new HashSet<string>
        {
            "权利要求书", "权利要求", "说明书", "说明书摘要", "摘要", "摘要附图", "说明书附图",
            "技术领域", "背景技术", "发明内容", "实用新型内容", "附图说明", "附图标记说明", "具体实施方式"
        };

        // 编号后接 ． . 、 ) ） 或空白，如「1．」「2、」「3 」
        private static readonly Regex ClaimNumber = new Regex(@"^\s*(\d{1,9})(?:\s*[．.、)）]|\s)\s*");

        public List<ParsedParagraph> Paragraphs { get; } = new List<ParsedParagraph>();

        /// <summary>"实用新型" 或 "发明"。</summary>
        public string DocType { get; }

        public DocumentParser(Word.Document doc)
        {
            bool utility = false;
            foreach (Word.Paragraph p in doc.Paragraphs)
            {
                string text = p.Range.Text ?? "";
                if (text.EndsWith("\r")) text = text.Substring(0, text.Length - 1);
                Paragraphs.Add(new ParsedParagraph
                {
                    Index = Paragraphs.Count + 1,
                    Paragraph = p,
                    CleanText = text,
                    NormText = Regex.Replace(text, @"\s+", "")
                });
                // One match in any paragraph is enough; with none the type stays 发明.
                if (Regex.IsMatch(text, "本实用新型|实用新型内容|实用新型名称")) utility = true;
            }
            DocType = utility ? "实用新型" : "发明";
        }

        public static bool IsMajorSection(string normText)
        {
            return normText != null && MajorSections.Contains(normText);
        }

        /// <summary>「权利要求书」标题之后、下一个主章节之前的编号权项；未编号的段落续接上一项。</summary>
        public List<ClaimEntry> ParseClaims()
        {
            var claims = new List<ClaimEntry>();
            // Only the first claims heading counts; with none, the returned list is empty.
            int i = Paragraphs.FindIndex(p => p.NormText == "权利要求书" || p.NormText == "权利要求");
            if (i < 0) return claims;
            ClaimEntry cur = null;
            for (i++; i < Paragraphs.Count && !IsMajorSection(Paragraphs[i].NormText); i++)
            {
                var p = Paragraphs[i];
                var m = ClaimNumber.Match(p.CleanText);
                // For example, 「2、一种装置」 gives Number 2, BodyStartOffset 2 and Text 「一种装置」. Text
                // before the first numbered paragraph is dropped because cur is still null. Blank
                // paragraphs are skipped. Other unnumbered ones are appended with no separator and
                // move EndParaIndex.
                if (m.Success)
                {
                    // The pattern allows at most nine digits, which always fit in an int, so
                    // int.Parse cannot overflow here.
                    cur = new ClaimEntry
                    {
                        Number = int.Parse(m.Groups[1].Value),
                        Text = p.CleanText.Substring(m.Length),
                        StartParaIndex = p.Index,
                        EndParaIndex = p.Index,
                        BodyStartOffset = m.Length
                    };
                    claims.Add(cur);
                }
                else if (cur != null && p.NormText.Length > 0)
                {
                    cur.Text += p.CleanText;
                    cur.EndParaIndex = p.Index;
                }
            }
            return claims;
        }
    }
}
