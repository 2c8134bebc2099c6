/*
 * Writes generated text into a Word document by section heading, matching each paragraph's
 * normalized text exactly. When the heading exists, the text goes after that section's last
 * paragraph. Otherwise a new heading and the text are placed before the first later heading in
 * SectionOrder, or at the document end. ParseSpecResult splits a combined reply into its
 * invention-content and embodiment parts so each can be inserted this way.
 */
using System;
using Microsoft.Office.Interop.Word;

namespace PatentDocChecker
{
    public static class AiWriteHelper
    {
        /// <summary>
        /// 将 AI 生成内容写入文档相应分段（已存在则追加末尾，不存在则按固定顺序插入）。
        /// </summary>
        public static void InsertOrCreateSection(Document doc, string sectionName, string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return;
            var parser = new DocumentParser(doc);

            // Ends as the start of the next major heading or the end of the last paragraph scanned
            // after the match; it stays -1 when the heading is the last paragraph.
            int insertAt = -1;
            bool found = false;
            foreach (var p in parser.Paragraphs)
            {
                if (p.NormText == sectionName) { found = true; continue; }
                if (found)
                {
                    // Stopping at the next major heading keeps the text inside the target section.
                    if (DocumentParser.IsMajorSection(p.NormText)) { insertAt = p.Paragraph.Range.Start; break; }
                    insertAt = p.Paragraph.Range.End;
                }
            }

            if (found)
            {
                if (insertAt < 0) insertAt = doc.Content.End;
                InsertTextAt(doc, insertAt, text);
            }
            else
            {
                // A name that is not in SectionOrder gives -1, so the new section goes before the
                // first listed heading found.
                int targetIdx = Array.IndexOf(SectionOrder, sectionName);
                int insertPos = doc.Content.End;
                foreach (var p in parser.Paragraphs)
                {
                    // Example: adding 附图说明 (position 3) to a document holding 技术领域, 背景技术 and
                    // 具体实施方式 inserts it before 具体实施方式 (position 4).
                    var idx = Array.IndexOf(SectionOrder, p.NormText);
                    if (idx > targetIdx) { insertPos = p.Paragraph.Range.Start; break; }
                }
                InsertHeadingAndText(doc, insertPos, sectionName, text);
            }
        }

        private static void InsertTextAt(Document doc, int pos, string text)
        {
            object s = pos, e = pos;
            // The surrounding line breaks keep the inserted text apart from the text on either
            // side of pos.
            doc.Range(ref s, ref e).InsertAfter("\n" + text.Trim() + "\n");
        }

        private static void InsertHeadingAndText(Document doc, int pos, string heading, string text)
        {
            object s = pos, e = pos;
            doc.Range(ref s, ref e).InsertAfter("\n" + heading + "\n" + text.Trim() + "\n");
        }

        /// <summary>
        /// 解析“同时撰写发明内容+具体实施方式”的返回结果，按【发明内容】/【具体实施方式】
        /// 切分为两段；若标记缺失则整体归入前一段。
        /// </summary>
        public static void ParseSpecResult(string result, out string invention, out string embodiment)
        {
            invention = "";
            embodiment = "";
            if (string.IsNullOrWhiteSpace(result)) return;
            int iInvent = result.IndexOf("【发明内容】", StringComparison.Ordinal);
            int iEmbody = result.IndexOf("【具体实施方式】", StringComparison.Ordinal);
            // With no markers, the whole reply counts as invention content; with only the
            // invention marker, anything before it is dropped.
            if (iInvent < 0 && iEmbody < 0) { invention = result.Trim(); return; }
            if (iInvent >= 0 && iEmbody < 0) { invention = result.Substring(iInvent + "【发明内容】".Length).Trim(); return; }
            if (iInvent < 0 && iEmbody >= 0) { invention = result.Substring(0, iEmbody).Trim(); embodiment = result.Substring(iEmbody + "【具体实施方式】".Length).Trim(); return; }
            // With the embodiment marker first, each part runs from its marker to the other marker
            // or the end.
            if (iEmbody < iInvent) { embodiment = result.Substring(iEmbody + "【具体实施方式】".Length, iInvent - (iEmbody + "【具体实施方式】".Length)).Trim(); invention = result.Substring(iInvent + "【发明内容】".Length).Trim(); return; }
            // Normal order: "【发明内容】A【具体实施方式】B" gives invention "A" and embodiment "B".
            invention = result.Substring(iInvent + "【发明内容】".Length, iEmbody - (iInvent + "【发明内容】".Length)).Trim();
            embodiment = result.Substring(iEmbody + "【具体实施方式】".Length).Trim();
        }

        /// <summary>检查某一主要分段是否已存在于文档。</summary>
        public static bool SectionExists(Document doc, string sectionName)
        {
            // Reparses the whole document on each call and matches only exact normalized heading
            // text.
            var parser = new DocumentParser(doc);
            foreach (var p in parser.Paragraphs)
                if (p.NormText == sectionName) return true;
            return false;
        }

        /// <summary>
        /// Expected order of the main description sections; it is used only to place a heading that
        /// is missing.
        /// </summary>
        private static readonly string[] SectionOrder = new[]
        {
            "技术领域", "背景技术", "发明内容", "附图说明", "具体实施方式", "说明书摘要"
        };
    }
}
