/*
 * Converts half-width punctuation in a Word document to full-width forms, highlights each changed
 * character in yellow and returns how many characters changed. Convert scans each paragraph's text
 * for characters listed in Map, skips decimal points and colons between digits, and replaces them
 * one range at a time. It then calls ConvertQuoteKind twice to turn straight double and single
 * quotes into alternating opening and closing curly quotes.
 */
using System.Collections.Generic;
using Word = Microsoft.Office.Interop.Word;

namespace PatentDocChecker
{
    /// <summary>
    /// 将中文专利文本中常见的半角标点转换为全角，并以黄色高亮标出
    /// 普通标点逐字符比对替换；引号用查找替换按左右交替处理
    /// </summary>
    public static class PunctuationConverter
    {
        /// <summary>
        /// 将文档中的半角标点改为全角并标黄，返回替换数量
        /// 按段落遍历，逐字符查找 Map 中的半角标点，从后往前逐个替换（避免位置偏移）
        /// </summary>
        public static int Convert(Word.Document doc)
        {
            if (doc == null) return 0;
            int total = 0;

            var paras = doc.Paragraphs;
            // The paragraph count is read once; every replacement swaps one character for one, so
            // the count and all character offsets stay valid throughout the loop.
            int pCount = paras.Count;

            for (int pi = 1; pi <= pCount; pi++)
            {
                Word.Paragraph para;
                try { para = paras[pi]; } catch { break; }

                Word.Range rg = para.Range;
                int start = rg.Start;
                string text = rg.Text ?? "";
                int len = text.Length;

                // 从前往后收集所有需要替换的位置
                List<KeyValuePair<int, char>> toSub = new List<KeyValuePair<int, char>>();
                for (int i = 0; i < len; i++)
                {
                    char c = text[i];
                    char fullWidth;
                    if (!Map.TryGetValue(c, out fullWidth)) continue;

                    // 豁免：小数点（数字.数字 或 数字.空格）
                    if (c == '.' && IsDecimalDot(text, i)) continue;
                    // 豁免：时间冒号（数字:数字）
                    if (c == ':' && IsTimeColon(text, i)) continue;

                    toSub.Add(new KeyValuePair<int, char>(i, fullWidth));
                }

                // 从后往前替换，避免位置偏移
                for (int k = toSub.Count - 1; k >= 0; k--)
                {
                    int pos = toSub[k].Key;
                    // The paragraph-relative index is added to the paragraph's start in the
                    // document to address exactly one character.
                    object rs = start + pos;
                    object re = start + pos + 1;
                    var r = doc.Range(ref rs, ref re);
                    r.Text = toSub[k].Value.ToString();
                    r.HighlightColorIndex = Word.WdColorIndex.wdYellow;
                    total++;
                }
            }

            // 双引号/单引号 特殊处理
            total += ConvertQuoteKind(doc, "\"", '\u201C', '\u201D');
            total += ConvertQuoteKind(doc, "'", '\u2018', '\u2019');

            return total;
        }

        /// <summary>
        /// Examples: 「3.5」 and 「3. 」 keep their dot, while a dot after a digit at the end of the
        /// text, or 「a.b」, becomes 「。」.
        /// </summary>
        private static bool IsDecimalDot(string t, int i)
        {
            if (i <= 0 || !char.IsDigit(t[i - 1])) return false;
            if (i + 1 < t.Length && char.IsDigit(t[i + 1])) return true;
            if (i + 1 < t.Length && t[i + 1] == ' ') return true;
            return false;
        }

        /// <summary>
        /// 「12:30」 keeps its colon; a digit on both sides is enough, whether or not the text is a
        /// time.
        /// </summary>
        private static bool IsTimeColon(string t, int i)
        {
            return i > 0 && char.IsDigit(t[i - 1]) &&
                   i + 1 < t.Length && char.IsDigit(t[i + 1]);
        }

        // 专利中的半角标点 → 全角映射
        static readonly Dictionary<char, char> Map = new Dictionary<char, char>
        {
            { ',', '，' },
            { '.', '。' },
            { ';', '；' },
            { ':', '：' },
            { '?', '？' },
            { '!', '！' },
            { '(', '（' },
            { ')', '）' },
            { '[', '【' },
            { ']', '】' },
            { '{', '｛' },
            { '}', '｝' },
            { '<', '〈' },
            { '>', '〉' },
        };

        /// <summary>
        /// 双引号/单引号 按左右交替替换为弯引号（用查找替换逐个实现）
        /// </summary>
        private static int ConvertQuoteKind(Word.Document doc, string findText, char openChar, char closeChar)
        {
            int cnt = 0;
            // isOpen carries across the whole document rather than per paragraph, so an unmatched
            // quote flips every later pair: three straight quotes give an opening, a closing and
            // then another opening quote.
            bool isOpen = true;

            Word.Range r = doc.Content.Duplicate;
            r.Find.ClearFormatting();
            r.Find.Replacement.ClearFormatting();
            r.Find.Text = findText;
            r.Find.Wrap = Word.WdFindWrap.wdFindStop;
            // Highlight only switches marking on, in Word's default colour; each replacement is
            // set to yellow below, matching the other punctuation.
            r.Find.Replacement.Highlight = 7;

            while (true)
            {
                r.Find.Replacement.Text = isOpen ? openChar.ToString() : closeChar.ToString();
                bool ok;
                try
                {
                    // On success Find.Execute redefines r as the replaced text, which is
                    // highlighted and then collapsed to its end so the next search starts after
                    // it. wdFindStop ends the loop at the document end instead of wrapping.
                    ok = r.Find.Execute(Replace: Word.WdReplace.wdReplaceOne);
                }
                catch { break; }

                if (!ok) break;
                r.HighlightColorIndex = Word.WdColorIndex.wdYellow;
                try { r.Collapse(Word.WdCollapseDirection.wdCollapseEnd); }
                catch { break; }
                isOpen = !isOpen;
                cnt++;
            }
            return cnt;
        }
    }
}
