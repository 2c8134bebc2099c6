/*
 * Checks that a part name followed by a number in the claims or the embodiment uses the same
 * number as the reference-sign list. ParseDrawingRefs builds a name-to-number map from the
 * reference-sign section. Check then walks the headings to mark which paragraphs belong to the
 * claims or the embodiment, and scans those paragraphs for every mapped name, longest first. A hit
 * counts only when BoundaryOk finds it is not part of a longer name and GetTrailingNumberSpan
 * finds a number after it. A differing number yields an error Finding that spans both the name and
 * the number.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PatentDocChecker
{
    /// <summary>
    /// 部件编号一致性校验：以"附图标记说明"中的"编号-部件名"为基准，校验其余部分出现"部件名+编号"时的编号是否一致。
    /// 为降低误报：
    /// - 仅在"权利要求书"和"具体实施方式"章节中查找；
    /// - 部件名不能是更长部件名的一部分；编号取部件名后（跳过空格和标点）的数字。
    /// </summary>
    public class PartNumberChecker : IDocumentChecker
    {
        // 匹配格式："编号-部件名" —— 允许 - — : ： 、 ， , ． . 或空格分隔
        private static readonly Regex RefSection = new Regex(@"(\d{1,4})\s*[-—:：、，,．.\s]?\s*([\u4e00-\u9fff]{1,16})");

        // 常见部件名后缀字：部件名后紧跟这些字时视为另一部件名的一部分，用于减少误报
        private static readonly HashSet<char> PartSuffixes = new HashSet<char>("板部件块体杆架轴座盖套管轮盘钩销钉柱筒壳腔台臂爪齿轮簧栓塞环片条丝芯头脚腿框网罩阀泵机表线缆带链叶片".ToCharArray());

        public List<Finding> Check(DocumentParser parser)
        {
            var findings = new List<Finding>();

            // An empty map means there is no reference-sign section or no parsable pair, so
            // nothing is checked.
            var drawingRefs = ParseDrawingRefs(parser);
            if (drawingRefs.Count == 0) return findings;

            // 确定哪些段落属于权利要求书或具体实施方式
            var targetIndices = new HashSet<int>();
            var claimsSet = new HashSet<string> { "权利要求书", "权利要求" };
            var excludedSet = new HashSet<string>
            {
                "摘要", "说明书摘要", "摘要附图", "说明书", "说明书附图",
                "技术领域", "背景技术", "发明内容", "实用新型内容", "附图说明"
            };

            // Only heading paragraphs switch mode. The claims headings and 具体实施方式 turn collection
            // on, while the reference-sign title and any excluded heading turn it off. Every other
            // paragraph inherits the current mode.
            string mode = "skip";   // skip / claims / embodiment
            bool afterSpecHeading = false;
            foreach (var p in parser.Paragraphs)
            {
                string n = p.NormText;

                if (IsFigureMarkSectionTitle(n))
                {
                    mode = "skip";
                    afterSpecHeading = false;
                    continue;
                }

                if (claimsSet.Contains(n))
                {
                    mode = "claims";
                    afterSpecHeading = false;
                    continue;
                }
                if (n == "具体实施方式")
                {
                    mode = "embodiment";
                    afterSpecHeading = false;
                    continue;
                }
                if (excludedSet.Contains(n))
                {
                    mode = "skip";
                    afterSpecHeading = (n == "说明书");
                    continue;
                }
                if (afterSpecHeading) continue;

                if (mode == "claims" || mode == "embodiment")
                {
                    targetIndices.Add(p.Index);
                }
            }

            // 对目标段落逐一校验（按部件名长度降序，先匹配长的，避免子串干扰）
            foreach (var p in parser.Paragraphs)
            {
                if (!targetIndices.Contains(p.Index)) continue;
                string t = p.CleanText;
                if (string.IsNullOrWhiteSpace(t)) continue;

                // Every occurrence of each name is examined, and startSearch then jumps past it,
                // so overlapping occurrences of the same name are not revisited.
                foreach (string name in drawingRefs.Keys.OrderByDescending(k => k.Length))
                {
                    int expected = drawingRefs[name];
                    int startSearch = 0;
                    while (true)
                    {
                        int idx = t.IndexOf(name, startSearch);
                        if (idx < 0) break;

                        int matchStart = idx;
                        int matchEnd = idx + name.Length;

                        if (BoundaryOk(t, matchStart, matchEnd, drawingRefs)
                            && GetTrailingNumberSpan(t, matchEnd, out int numStart, out int numLen))
                        {
                            string actualText = t.Substring(numStart, numLen);
                            // The number is compared as text, so full-width digits such as 「１０」,
                            // which char.IsDigit accepts, differ from 「10」 and are reported.
                            // Example: with 底座→10, the text 「底座（11）固定」 skips the bracket, reads
                            // 「11」 and yields a finding that covers 「底座（11」.
                            if (actualText != expected.ToString())
                            {
                                findings.Add(new Finding
                                {
                                    ParagraphIndex = p.Index,
                                    Start = matchStart,
                                    Length = (numStart + numLen) - matchStart,
                                    Category = "部件编号",
                                    Severity = "错误",
                                    Message = $"部件名「{name}」后的编号「{actualText}」与附图标记说明中的「{expected}」不一致。",
                                    Suggestion = "请核对附图标记说明，将正文中的编号修改为与基准一致，或修正附图标记说明。"
                                });
                            }
                        }

                        startSearch = idx + name.Length;
                    }
                }
            }

            return findings;
        }

        /// <summary>
        /// 解析"附图标记说明"段落：格式如 "1 第一板 2 仓门"
        /// </summary>
        private static Dictionary<string, int> ParseDrawingRefs(DocumentParser parser)
        {
            var map = new Dictionary<string, int>();
            bool inside = false;

            foreach (var p in parser.Paragraphs)
            {
                string n = p.NormText;
                // The title's own paragraph is parsed too, for pairs written on the same line.
                if (n == "附图标记说明" || n == "附图标记" ||
                    n.StartsWith("附图标记说明") || n.StartsWith("附图标记"))
                {
                    inside = true;
                }
                else if (!inside) continue;
                else if (DocumentParser.IsMajorSection(n)) break;

                // Example: 「1 第一板 2 仓门」 yields 第一板→1 and 仓门→2. A name takes up to 16 consecutive
                // CJK characters, so 「10-底座固定于」 gives the single name 底座固定于.
                var matches = RefSection.Matches(p.CleanText);
                foreach (Match m in matches)
                {
                    string numStr = m.Groups[1].Value;
                    string name = m.Groups[2].Value.Trim();
                    if (string.IsNullOrEmpty(name)) continue;

                    int num;
                    // When a name occurs twice, its first pairing is kept.
                    if (int.TryParse(numStr, out num) && !map.ContainsKey(name))
                    {
                        map[name] = num;
                    }
                }
            }
            return map;
        }

        /// <summary>
        /// 判断某段落标题是否为"附图标记说明"或"附图标记"（含常见变体）
        /// </summary>
        private static bool IsFigureMarkSectionTitle(string n)
        {
            return n == "附图标记说明" || n == "附图标记" ||
                   n.StartsWith("附图标记说明") || n.StartsWith("附图标记");
        }

        /// <summary>
        /// 引用边界检查：
        /// - 向前：前一个字符是中文且与部件名拼接后仍在 map 中，则当前匹配属于更长的部件名
        /// - 向后：部件名拼上后一个字符后在 map 中，则当前匹配属于更长的部件名
        /// - 向后：后一个字符是中文的常见部件后缀，则视为其他部件名的一部分
        /// </summary>
        private static bool BoundaryOk(string t, int start, int end, Dictionary<string, int> map)
        {
            // Example: with 支撑板 and 第一支撑板 both in the map, 支撑板 inside 「第一支撑板3」 sits at offset 2 of
            // the longer key, so the text at start - 2 equals 第一支撑板. The hit is rejected, and only
            // the longer name is checked.
            string candidate = t.Substring(start, end - start);

            // 落在文中某个更长部件名之内（如「第一支撑板」中的「支撑板」），则属于该长名
            foreach (string longer in map.Keys)
                for (int i = longer.Length > candidate.Length ? longer.IndexOf(candidate) : -1; i >= 0; i = longer.IndexOf(candidate, i + 1))
                    if (start - i >= 0 && start - i + longer.Length <= t.Length && string.CompareOrdinal(t, start - i, longer, 0, longer.Length) == 0)
                        return false;

            // 向前检查
            if (start > 0)
            {
                char before = t[start - 1];
                // 如果前一个字符是中文，再拼上候选串，看是否还在 map 中
                if (before >= 0x4E00 && before <= 0x9FFF)
                {
                    string withBefore = t.Substring(start - 1, candidate.Length + 1);
                    if (map.ContainsKey(withBefore)) return false;
                }
            }

            // 向后检查
            if (end < t.Length)
            {
                // Example: 底座 inside 「底座板」 is rejected because 板 is a listed suffix, even when 底座板
                // is not itself in the map.
                char after = t[end];
                string withAfter = candidate + after;
                if (map.ContainsKey(withAfter)) return false;
                if (after >= 0x4E00 && after <= 0x9FFF && PartSuffixes.Contains(after))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 从 after 开始，跳过分隔符，找紧跟其后的编号（阿拉伯数字）。
        /// </summary>
        private static bool GetTrailingNumberSpan(string t, int after, out int numStart, out int numLen)
        {
            numStart = -1;
            numLen = 0;
            int i = after;

            // Spaces, the ideographic space, commas, the enumeration comma, colons, semicolons and
            // both kinds of parentheses are skipped before the number, so 「底座（10）」 and 「底座，10」
            // both read 「10」.
            while (i < t.Length)
            {
                char c = t[i];
                if (c == ' ' || c == '\u3000' || c == '，' || c == ',' ||
                    c == '、' || c == '：' || c == ':' || c == '（' || c == '(' ||
                    c == '）' || c == ')' || c == '；' || c == ';')
                {
                    i++;
                    continue;
                }
                break;
            }

            // Reaching the end with only separators means no number follows, so the name is not
            // checked.
            if (i >= t.Length) return false;

            // 带括号编号：110(1) / 110（1）
            if (t[i] == '(' || t[i] == '（')
            {
                int closeHalf = t.IndexOf(')', i);
                int closeFull = t.IndexOf('）', i);
                int close = (closeHalf >= 0 && (closeFull < 0 || closeHalf < closeFull)) ? closeHalf : closeFull;
                if (close > i + 1)
                {
                    numStart = i;
                    numLen = (close - i) + 1;
                    return true;
                }
            }

            // Only a digit right after the separators counts; in 「底座上10」 the character 上 stops the
            // scan and nothing is read.
            if (char.IsDigit(t[i]))
            {
                int numEnd = i;
                while (numEnd < t.Length && char.IsDigit(t[numEnd])) numEnd++;
                numStart = i;
                numLen = numEnd - i;
                return true;
            }

            return false;
        }
    }
}
