/*
 * Turns the numbered claims of a Word patent document into prose paragraphs and inserts them into
 * a chosen section. CopyTo parses the claims and runs each one through Rewrite. Rewrite splits a
 * claim at 其特征在于 or 其特征是 and rebuilds it as an independent or dependent sentence, then applies one
 * of two bracket filters chosen by the target section. CopyTo then gets a character offset from
 * FindInsertPosition, which rescans the document with its own DocumentParser. It inserts the
 * joined text there and highlights the neighbouring body paragraphs.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;

namespace PatentDocChecker
{
    /// <summary>
    /// 将权利要求改写为说明书/发明内容段落并插入目标章节。
    /// 核心思路（文本层面）：
    ///   "一种X，其特征在于，构件……和……"
    ///   → "本发明提供一种X，构件……和……"
    ///   → "进一步地，如上所述的Y，其中，可选的是，构件……和……"  （Y 为所依从的权项主题名称）
    /// </summary>
    public static class ClaimRewriter
    {
        public static void CopyTo(Word.Document doc, string targetSection)
        {
            var parser = new DocumentParser(doc);
            var claims = parser.ParseClaims();
            if (claims.Count == 0)
            {
                MessageBox.Show("未找到「权利要求书」章节或其中没有编号权项。", "专利工具");
                return;
            }

            // The prefix is 本实用新型 only when the parser reports that type; any other value falls
            // back to 本发明.
            string self = parser.DocType == "实用新型" ? "本实用新型" : "本发明";
            var sb = new StringBuilder();
            // 改写到“具体实施方式”时保留部件编号数字（仅去掉括号），否则连同括号一并去掉
            bool keepUnbracketed = targetSection == "具体实施方式";
            foreach (var c in claims)
            {
                // Each rewritten claim is followed by an empty line, so claims are separated by a
                // blank; TrimEnd then drops the final blank and line break so nothing trails the
                // inserted text.
                sb.AppendLine(Rewrite(c.Text, self, keepUnbracketed));
                sb.AppendLine();
            }
            string content = sb.ToString().TrimEnd();

            int insertPos = FindInsertPosition(doc, targetSection,
                out Word.Range prevRange, out Word.Range nextRange);
            // A negative position means the target heading was never seen; the document is then
            // left unchanged, although the claims were already rewritten.
            if (insertPos < 0)
            {
                MessageBox.Show("未找到「" + targetSection + "」章节，无法插入。", "专利工具");
                return;
            }

            // 从插入点用首尾 "\n" 分段，构成新段落
            doc.Range(insertPos, insertPos).InsertAfter("\n" + content + "\n");

            // 高亮插入点前后的正文段落
            try { if (prevRange != null) prevRange.HighlightColorIndex = Word.WdColorIndex.wdYellow; } catch { }
            // Errors here are swallowed so that a problem with either neighbouring range cannot
            // stop the confirmation after the text is already in the document.
            try { if (nextRange != null) nextRange.HighlightColorIndex = Word.WdColorIndex.wdYellow; } catch { }

            MessageBox.Show(string.Format("已将 {0} 项权利要求改写并复制到「{1}」章节。",
                            claims.Count, targetSection), "专利工具");
        }

        /// <summary>
        /// 返回文本插入点（字符位置）。
        /// "发明内容"/"具体实施方式"插入到章节标题后第一个非空正文段之后；
        /// 其余章节插入到章节末尾（下一个大类标题之前或文档结尾）。
        /// 对"发明内容"/"具体实施方式"，另外返回插入点前的正文段与其后的下一个非空段。
        /// </summary>
        private static int FindInsertPosition(Word.Document doc, string target,
                                              out Word.Range prevRange, out Word.Range nextRange)
        {
            prevRange = null;
            nextRange = null;
            var parser = new DocumentParser(doc);
            int insertEnd = -1;        // 章节末尾位置
            int embodimentEnd = -1;    // 标题后第一个非空正文段的结尾位置
            Word.Paragraph firstBody = null;  // 章节标题后第一个非空正文段
            Word.Paragraph nextBody = null;  // 其后的下一个非空段
            bool found = false;

            // Paragraphs before the first heading whose normalised text equals target exactly are
            // skipped. After it, a major heading ends the section and any other paragraph extends
            // it, with the first two non-empty ones remembered.
            foreach (var p in parser.Paragraphs)
            {
                string norm = p.NormText;
                if (norm == target)
                {
                    found = true;
                    continue;
                }
                if (!found) continue;

                if (DocumentParser.IsMajorSection(norm))
                {
                    insertEnd = p.Paragraph.Range.Start;
                    break;
                }

                if (embodimentEnd < 0 && !string.IsNullOrWhiteSpace(p.CleanText))
                {
                    embodimentEnd = p.Paragraph.Range.End;   // 非空正文段之后插入
                    firstBody = p.Paragraph;
                }
                else if (firstBody != null && nextBody == null && !string.IsNullOrWhiteSpace(p.CleanText))
                {
                    nextBody = p.Paragraph;                  // 下一个非空段
                }
                insertEnd = p.Paragraph.Range.End;           // 章节当前末尾
            }
            // If the heading is the last paragraph, nothing sets insertEnd, so the document end is
            // used; if the heading was never seen, insertEnd stays -1 and becomes the not-found
            // result.
            if (found && insertEnd < 0) insertEnd = doc.Content.End;

            // Example: for 具体实施方式 followed by an empty paragraph and then body paragraphs A and B,
            // pos is A's end and the highlight ranges are A and B. Other targets insert after the
            // section's last paragraph, empty ones included.
            int pos = (target == "发明内容" || target == "具体实施方式") && embodimentEnd >= 0
                ? embodimentEnd
                : insertEnd;

            if (target == "发明内容" || target == "具体实施方式")
            {
                prevRange = firstBody != null ? firstBody.Range : null;
                nextRange = nextBody != null ? nextBody.Range : null;
            }
            return pos;
        }

        /// <summary>默认改写规则</summary>
        private static string Rewrite(string text, string self, bool keepNums)
        {
            // 根据目标章节选择编号处理方式
            Func<string, string> numFilter = keepNums ? KeepUnbracketedNums : CleanBracketNums;
            // 去掉开头编号
            text = Regex.Replace(text, @"^\s*\d+\s*[．.]\s*", "");
            text = text.Trim();

            // Example: 「1. 一种夹具(10)，其特征在于，包括底座(1)。」 loses its number and splits into pre
            // 「一种夹具(10)，」 and feat 「包括底座(1)。」 once the leading comma is stripped. With the default
            // filter it ends as 「本发明提供一种夹具，包括底座。」. When both markers occur, 其特征在于 is used.
            int markerIdx = text.IndexOf("其特征在于");
            int altMarkerIdx = text.IndexOf("其特征是");
            // 无"其特征在于/其特征是"结构 → 直接加前缀
            if (markerIdx < 0 && altMarkerIdx < 0)
            {
                return numFilter.Invoke(self + "的" + text);
            }

            string pre, feat;
            if (markerIdx >= 0)
            {
                pre = text.Substring(0, markerIdx).Trim();
                feat = text.Substring(markerIdx + "其特征在于".Length).Trim();
            }
            else
            {
                pre = text.Substring(0, altMarkerIdx).Trim();
                feat = text.Substring(altMarkerIdx + "其特征是".Length).Trim();
            }
            feat = Regex.Replace(feat, @"^[，,、：:；;]+", "").Trim();

            // 从属权利要求
            Match dep = Regex.Match(pre, @"根据权利要求\s*\d+\s*所述的(.+)$");
            if (!dep.Success)
            {
                // This is the fallback for other references such as "根据权利要求1-3任一项所述装置",
                // "根据权利要求1或2所述的装置" or "如权利要求1所述的装置". "的" is optional here.
                dep = Regex.Match(pre, @"(?:根据|如)权利要求\s*[^，。；：]*?\s*所述的?(.+)$");
            }
            if (dep.Success)
            {
                string baseSubject = dep.Groups[1].Value;
                baseSubject = TrimTrailingPunctuation(baseSubject).Replace("一种", "").Replace("所述", "").Trim();
                return numFilter.Invoke($"进一步地，如上所述的{baseSubject}，其中，可选的是，{feat}");
            }

            // 独立权利要求
            string subject = pre.Replace("一种", "");
            subject = TrimTrailingPunctuation(subject).Trim();
            return numFilter.Invoke($"{self}提供一种{subject}，{feat}");
        }

        private static string TrimTrailingPunctuation(string s)
        {
            return Regex.Replace(s, @"[，,、。．：:；;]+$", "");
        }

        /// <summary>去掉圆括号数字标号（连同括号内数字）</summary>
        private static string CleanBracketNums(string s)
        {
            // Half- and full-width parentheses are accepted in any pairing, such as 「(3）」;
            // brackets that hold anything besides digits and spaces are kept.
            s = Regex.Replace(s, @"[（(]\s*\d+\s*[）)]", "");
            s = Regex.Replace(s, @"\s{2,}", " ");
            return s.Trim();
        }

        /// <summary>"改写到实施方式"：去掉圆括号部件标号的括号，保留其中的数字</summary>
        private static string KeepUnbracketedNums(string s)
        {
            // 仅去括号，保留数字
            s = Regex.Replace(s, @"[（(]\s*(\d+)\s*[）)]", "$1");
            s = Regex.Replace(s, @"\s{2,}", " ");
            return s.Trim();
        }
    }
}
