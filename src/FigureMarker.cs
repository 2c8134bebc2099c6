/*
 * Inserts figure reference numbers after part names in a Word document's claims and
 * detailed-embodiment sections. Apply reads number–name pairs from the 附图标记 section and lets the
 * user edit them in FigureMarkForm. It then classifies paragraphs by section heading to decide
 * which to touch, and whether numbers get full-width parentheses (claims) or none (embodiment).
 * For each eligible paragraph it finds name occurrences in the plain text, then InsertByFind
 * re-finds those names in the Word range and inserts and highlights the numbers there. Names
 * already followed by a number are left alone, and differing numbers are reported as mismatches.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Linq;
using Word = Microsoft.Office.Interop.Word;

namespace PatentDocChecker
{
    public static class FigureMarker
    {
        // 常见部件词尾字（用于避免在部件名后继续匹配出"词语残片"）
        private static readonly HashSet<char> PartSuffixes =
            new HashSet<char>("板部件块体杆架轴座盖套管轮盘钩销钉柱筒壳腔台臂爪齿轮簧栓塞环片条丝芯头脚腿框网罩阀泵机表线缆带链叶片构元层系统器组".ToCharArray());

        // 明显非技术词的停用词
        private static readonly HashSet<string> InvalidPartNames =
            new HashSet<string>(new[]
            {
                "特征", "在于", "包括", "包含", "具有", "设有", "设置", "连接", "固定", "安装",
                "所述", "该", "此", "其", "一种", "一个", "上述", "所述的", "本公开", "本发明",
                "实用新型", "本实用新型", "权利要求", "实施例", "实施方式", "步骤", "方法",
                "技术", "方案", "装置", "系统", "结构", "部分", "组件"
            });

        /// <summary>
        /// Returns without changing the document when the dialog is cancelled or the user declines
        /// after the ignored-lines warning. When the edited map is empty, it shows a message and
        /// returns.
        /// </summary>
        public static void Apply(Word.Document doc)
        {
            var parser = new DocumentParser(doc);
            var map = ParseMarks(parser);
            // 再次过滤（以防文档中残留明显非技术词）
            map = FilterValidPartNames(map);

        // 先提示用户确认 / 编辑标号→技术名词（阻塞插入）
        using (var dlg = new FigureMarkForm(map))
        {
            if (dlg.ShowDialog() != DialogResult.OK || dlg.EditedMap == null)
                return;
            // Parses the text box again; answering No to the warning aborts the whole run.
            if (!dlg.ConfirmWithIgnoredWarning())
                return;
            map = dlg.EditedMap;
        }

        // An empty map can come from the document or from the user deleting every line.
        if (map.Count == 0)
        {
            MessageBox.Show("未找到有效的「编号—部件名」条目（每行格式：编号—部件名，如 1—底座）。\n请确认附图标记说明格式，或在确认框中手动补充。", "专利工具");
            return;
        }

            // 权利要求书段落（用于区分插入格式）
            var claimPara = new HashSet<int>();
            // Claim paragraphs run from a 权利要求书/权利要求 heading up to the next major section heading;
            // membership later selects the parenthesised suffix.
            bool inClaim = false;
            foreach (var pp in parser.Paragraphs)
            {
                string n = pp.NormText;
                if (n == "权利要求书" || n == "权利要求") { inClaim = true; continue; }
                if (inClaim && DocumentParser.IsMajorSection(n)) { inClaim = false; continue; }
                if (inClaim) claimPara.Add(pp.Index);
            }

        // 附图标记说明段落（裸置编号：权利要求书/具体实施方式外，整栏不插入，如「附图标记说明」全文）
        var figMarkPara = new HashSet<int>();
        // The title paragraph itself is included, so pairs written on the heading line are also
        // left unnumbered.
        bool inFigMark = false;
        foreach (var pp in parser.Paragraphs)
        {
            string n = pp.NormText;
            if (IsFigureMarkSectionTitle(n)) { inFigMark = true; figMarkPara.Add(pp.Index); continue; }
            if (inFigMark && DocumentParser.IsMajorSection(n)) { inFigMark = false; continue; }
            if (inFigMark) figMarkPara.Add(pp.Index);
        }

            // 只处理权利要求书 / 具体实施方式；摘要、技术领域、附图说明等仅参考附图标记说明
            var skipPara = new HashSet<int>();
            var claimSections = new HashSet<string>(new[]
            {
                "权利要求书", "权利要求"
            });
            var excludeSections = new HashSet<string>(new[]
            {
                "摘要", "说明书摘要", "摘要附图", "说明书", "说明书附图", "技术领域", "背景技术", "发明内容",
                "实用新型内容", "附图说明"
            });
            // Starts as "skip", so paragraphs before any recognised heading are never modified.
            // Only paragraphs under a claims or 具体实施方式 heading stay out of skipPara.
            string section = "skip";
            bool afterSkipHeading = false;

            foreach (var pp in parser.Paragraphs)
            {
                string n = pp.NormText;

                // Checked first, so a figure-mark title ends a claims or embodiment section even
                // though it is not in excludeSections.
                if (IsFigureMarkSectionTitle(n))
                {
                    section = "skip";
                    afterSkipHeading = false;
                    skipPara.Add(pp.Index);
                    continue;
                }

                // Every recognised heading is added to skipPara, so no number is inserted into a
                // heading line.
                if (claimSections.Contains(n))
                {
                    section = "claims";
                    afterSkipHeading = false;
                    skipPara.Add(pp.Index);
                    continue;
                }
                if (n == "具体实施方式")
                {
                    section = "embodiment";
                    afterSkipHeading = false;
                    skipPara.Add(pp.Index);
                    continue;
                }
                // 离开权利要求书/具体实施方式后，排除段落不插入
                if (excludeSections.Contains(n))
                {
                    section = "skip";
                    afterSkipHeading = (n == "说明书");
                    skipPara.Add(pp.Index);
                    continue;
                }
                if (afterSkipHeading)
                {
                    skipPara.Add(pp.Index);
                    continue;
                }

                if (section == "skip")
                {
                    skipPara.Add(pp.Index);
                }
            }

            int count = 0;
            var mismatches = new List<string>();

            foreach (var pp in parser.Paragraphs)
            {
                if (skipPara.Contains(pp.Index)) continue;
                if (figMarkPara.Contains(pp.Index)) continue; // 附图标记说明保持裸置编号
                string t = pp.CleanText;
                if (string.IsNullOrWhiteSpace(t)) continue;

                bool isClaim = claimPara.Contains(pp.Index);
                // Candidates are collected per occurrence here, but InsertByFind uses one per name
                // and re-finds every occurrence in the Word range.
                var candidates = new List<InsertPoint>();
                var consumed = new List<int[]>();

                // Spans are half-open [s,e) offsets in CleanText; spans that only touch do not
                // overlap.
                bool Overlaps(int s, int e)
                {
                    foreach (var r in consumed)
                        if (s < r[1] && e > r[0]) return true;
                    return false;
                }

                // 长词优先匹配
                foreach (var name in map.Keys.OrderByDescending(k => k.Length))
                {
                    string expected = map[name].ToString();
                    // Longest names are consumed first: with 底座板→2 and 底座→1, "底座板与底座" claims [0,3)
                    // for 底座板, then 底座 at 0 is rejected and only the one at [4,6) is kept.
                    int idx = t.IndexOf(name);
                    while (idx >= 0)
                    {
                        int s = idx, e = idx + name.Length;
                        // A rejected occurrence advances past the name without being consumed, so
                        // a shorter name may still match inside it.
                        if (Overlaps(s, e) || !BoundaryOk(t, s, e, map))
                        {
                            idx = t.IndexOf(name, idx + name.Length);
                            continue;
                        }

                        string existing;
                        // With 底座 mapped to 1, "底座（2）" yields existing "2" and the warning
                        // "底座=1≠2"; "底座1" yields no warning.
                        if (TryGetTrailingNumber(t, e, out existing))
                        {
                            // 文档里原有的编号——已存在，跳过插入；若与映射不符则记录警告
                            if (existing != expected)
                            {
                                string warnKey = name + "=" + expected + "≠" + existing;
                                if (!mismatches.Contains(warnKey)) mismatches.Add(warnKey);
                            }
                            consumed.Add(new int[] { s, e });
                            idx = t.IndexOf(name, idx + name.Length);
                            continue;
                        }

                        // Suffix is "（1）" in claims and "1" in the embodiment; Pos is the
                        // CleanText offset just after the name.
                        candidates.Add(new InsertPoint
                        {
                            Name = name,
                            Pos = e,
                            Suffix = isClaim ? "（" + map[name] + "）" : map[name].ToString(),
                            Number = map[name]
                        });
                        consumed.Add(new int[] { s, e });
                        idx = t.IndexOf(name, idx + name.Length);
                    }
                }

                // count adds only the numbers InsertByFind actually inserts, not the candidates
                // found here.
                count += InsertByFind(doc, pp, candidates, map, mismatches);
            }

            string msg = string.Format(
                "已在权利要求书与说明书「具体实施方式」中插入附图标记编号 {0} 处（已黄色高亮）。\n（权利要求书内加中文括号「（编号）」，具体实施方式内不加括号；摘要、技术领域、背景技术、发明内容、附图标记说明等未插入）",
                count);
            if (mismatches.Count > 0)
            {
                // Lists only the first 20 warnings; the extra line gives the total.
                msg += "\n\n检测到以下编号不一致（未自动插入，请手动核对）：\n" + string.Join("\n", mismatches.Take(20));
                if (mismatches.Count > 20) msg += "\n……等共 " + mismatches.Count + " 处";
            }
            MessageBox.Show(msg, "专利工具");
        }

        /// <summary>用 Word 原生 Find 插入编号（保留原文格式，仅给编号加黄底高亮）。</summary>
        private static int InsertByFind(Word.Document doc, ParsedParagraph pp,
            List<InsertPoint> candidates, Dictionary<string, int> map, List<string> mismatches)
        {
            // Returns how many suffixes were inserted in this paragraph; candidates only decide
            // which names are searched and which suffix each gets.
            if (candidates.Count == 0) return 0;

            // Groups by name and takes the first candidate's suffix; groups are ordered longest
            // name first before becoming a dictionary.
            var uniqueNames = candidates
                .GroupBy(c => c.Name)
                .OrderByDescending(g => g.Key.Length)
                .ToDictionary(g => g.Key, g => g.First());

            int n = 0;
            // Document-position spans already handled in this paragraph. A numbered span covers
            // the name plus its inserted suffix, so a later name overlapping it is rejected.
            var claimed = new List<Tuple<int, int>>();

            foreach (var kv in uniqueNames)
            {
                string name = kv.Key;
                var c = kv.Value;
                string suffix = c.Suffix;
                int num = c.Number;

                // A fresh paragraph range each time; after a successful Execute, r shrinks to the
                // found text and the next Execute continues from there to the end of the document,
                // so the loop stops at the first hit past this paragraph.
                Word.Range r = pp.Paragraph.Range;
                r.Find.ClearFormatting();
                r.Find.Text = name;
                r.Find.MatchCase = false;
                r.Find.MatchWholeWord = false;
                r.Find.MatchWildcards = false;
                r.Find.MatchSoundsLike = false;
                r.Find.MatchAllWordForms = false;
                r.Find.Forward = true;
                r.Find.Wrap = Word.WdFindWrap.wdFindStop;
                r.Find.Format = false;

                // The paragraph end is re-read on every pass, so it includes text this call has
                // already inserted.
                while (r.Find.Execute(FindText: name, ReplaceWith: Type.Missing) && r.End <= pp.Paragraph.Range.End)
                {
                    bool overlap = false;
                    foreach (var r2 in claimed)
                    {
                        if (r.Start < r2.Item2 && r.End > r2.Item1) { overlap = true; break; }
                    }
                    // Repeats the text-based boundary test on the live range, because a Find hit
                    // may be one the text pass rejected.
                    if (!overlap && BoundaryOkAtRange(r, name, map, pp))
                    {
                        Word.Range afterEnd = r.Duplicate;
                        object arg = Word.WdCollapseDirection.wdCollapseEnd;
                        afterEnd.Collapse(ref arg);
                        arg = Word.WdUnits.wdCharacter;
                        // A 20-character look-ahead covers a few separators plus a short number.
                        // It may run past the paragraph mark, but TryGetTrailingNumber stops at
                        // the '\r' because it is neither a separator nor a digit.
                        object count = 20;
                        afterEnd.MoveEnd(ref arg, ref count);
                        string tail = afterEnd.Text ?? "";

                        string existing;
                        if (TryGetTrailingNumber(tail, 0, out existing))
                        {
                            if (existing != num.ToString())
                            {
                                string warnKey = name + "=" + num + "≠" + existing;
                                if (!mismatches.Contains(warnKey)) mismatches.Add(warnKey);
                            }
                            claimed.Add(Tuple.Create(r.Start, r.End));
                        }
                        else
                        {
                            // InsertAfter on the collapsed range expands it over the new text, so
                            // the highlight touches only the suffix, not the name.
                            Word.Range ins = r.Duplicate;
                            arg = Word.WdCollapseDirection.wdCollapseEnd;
                            ins.Collapse(ref arg);
                            ins.InsertAfter(suffix);

                            // 只给插入的编号加黄色高亮
                            ins.HighlightColorIndex = Word.WdColorIndex.wdYellow;

                            claimed.Add(Tuple.Create(r.Start, ins.End));
                            n++;
                        }
                    }
                }
            }

            return n;
        }

        /// <summary>
        /// Reads one character before the Word range (only when the name is not at the paragraph
        /// start) and one after it, then applies BoundaryOk to that short buffer.
        /// </summary>
        private static bool BoundaryOkAtRange(Word.Range nameRange, string name, Dictionary<string, int> map, ParsedParagraph pp)
        {
            char? prev = null;
            if (nameRange.Start > pp.Paragraph.Range.Start)
            {
                Word.Range pr = nameRange.Duplicate;
                object prevArg = Word.WdUnits.wdCharacter;
                object prevCount = -1;
                // Moves the start back one character, collapses to it and extends by one, leaving
                // a one-character range just before the name.
                pr.MoveStart(ref prevArg, ref prevCount);
                prevArg = Word.WdCollapseDirection.wdCollapseStart;
                pr.Collapse(ref prevArg);
                prevArg = Word.WdUnits.wdCharacter;
                prevCount = 1;
                pr.MoveEnd(ref prevArg, ref prevCount);
                string ps = pr.Text;
                if (!string.IsNullOrEmpty(ps)) prev = ps[0];
            }

            char? next = null;
            Word.Range nr = nameRange.Duplicate;
            object nextArg = Word.WdCollapseDirection.wdCollapseEnd;
            nr.Collapse(ref nextArg);
            nextArg = Word.WdUnits.wdCharacter;
            object nextCount = 1;
            nr.MoveEnd(ref nextArg, ref nextCount);
            string ns = nr.Text;
            if (!string.IsNullOrEmpty(ns)) next = ns[0];

            string buf = "";
            if (prev.HasValue) buf += prev.Value;
            buf += name;
            if (next.HasValue) buf += next.Value;

            // Offset of the name inside buf: 1 when a previous char was added. E.g. prev '该', name
            // "底座", next '板' gives buf "该底座板", nameStart=1, nameEnd=3.
            int nameStart = prev.HasValue ? 1 : 0;
            int nameEnd = nameStart + name.Length;
            return BoundaryOk(buf, nameStart, nameEnd, map);
        }

        /// <summary>过滤无效标号：保留至少2个字符且不在停用词表中的名称。</summary>
        private static Dictionary<string, int> FilterValidPartNames(Dictionary<string, int> map)
        {
            // For example, {"底座":1,"该":2,"装置":3} keeps only 底座.
            var result = new Dictionary<string, int>();
            foreach (var kv in map)
            {
                string name = kv.Key;
                if (name.Length < 2) continue;
                if (InvalidPartNames.Contains(name)) continue;
                result[name] = kv.Value;
            }
            return result;
        }

        /// <summary>
        /// Rejects a match that is really part of a longer name. Before: if the preceding CJK
        /// character plus the name is a map key, the match fails, so with 上底座 and 底座 both mapped,
        /// 底座 inside "上底座" is rejected. After: a following character that completes a map key, or a
        /// CJK character in PartSuffixes, also rejects it.
        /// </summary>
        private static bool BoundaryOk(string t, int start, int end, Dictionary<string, int> map)
        {
            string name = t.Substring(start, end - start);

            // —— 前一个：如果与前面的字符能组成另一个更长的标号名，则拒绝 ——
            if (start > 0)
            {
                char ch = t[start - 1];
                // Same range as the CJK class in the parsing regex.
                bool isChinese = (ch >= 0x4E00 && ch <= 0x9FFF);
                if (isChinese)
                {
                    string candidate = t.Substring(start - 1, name.Length + 1);
                    if (map.ContainsKey(candidate)) return false;
                }
            }

            // —— 后一个：名称后的字符 ——
            if (end < t.Length)
            {
                char ch = t[end];
                // 名称后面紧接另一个标号名（例如 "底座" 后面紧跟 "板" → "底座板"）
                if (map.ContainsKey(name + ch)) return false;
                // 名称后面是明显的词尾字（部件名不应该继续），避免 "底座板"、"支架体" 这样的漏判
                if (ch >= 0x4E00 && ch <= 0x9FFF && PartSuffixes.Contains(ch)) return false;
            }

            return true;
        }

        /// <summary>
        /// True only when the number right after the name, past separators, equals num as a string.
        /// </summary>
        private static bool AlreadyNumbered(string t, int after, string num)
        {
            string existing;
            return TryGetTrailingNumber(t, after, out existing) && existing == num;
        }

        /// <summary>
        /// 取名称后方已有的编号：允许空白、全角括号、中文逗号等分隔符，
        /// 返回编号字符串（可能是纯数字或含字母的混合编号）。
        /// </summary>
        private static bool TryGetTrailingNumber(string t, int after, out string number)
        {
            // Skips half- and full-width spaces, commas, colons, semicolons, enumeration commas
            // and both kinds of brackets, then reads a run of digits. From the end of 底座 in
            // "底座，（12）" it returns "12". It returns false at end of string or on any other
            // character.
            number = null;
            int i = after;
            while (i < t.Length)
            {
                char ch = t[i];
                if (ch == ' ' || ch == '\u3000' || ch == '，' || ch == ',' || ch == '、' || ch == '：' || ch == ':' || ch == '（' || ch == '(' || ch == '）' || ch == ')' || ch == '；' || ch == ';')
                    i++;
                else break;
            }
            if (i >= t.Length) return false;

            if (t[i] == '(' || t[i] == '（')
            {
                int closeIdx = t.IndexOf(')', i);
                int closeCn = t.IndexOf('）', i);
                int close = (closeIdx >= 0 && (closeCn < 0 || closeIdx < closeCn)) ? closeIdx : closeCn;
                if (close > i + 1)
                {
                    number = t.Substring(i + 1, close - i - 1);
                    return true;
                }
            }

            if (char.IsDigit(t[i]))
            {
                int j = i;
                while (j < t.Length && char.IsDigit(t[j])) j++;
                number = t.Substring(i, j - i);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Collects pairs from the first 附图标记 heading up to the next major section heading, then
        /// stops scanning.
        /// </summary>
        public static Dictionary<string, int> ParseMarks(DocumentParser parser)
        {
            var map = new Dictionary<string, int>();
            bool inFigMark = false;
            foreach (var pp in parser.Paragraphs)
            {
                string n = pp.NormText;
                // The title's own paragraph is parsed too, for pairs written on the same line.
                if (IsFigureMarkSectionTitle(n)) inFigMark = true;
                else if (inFigMark && DocumentParser.IsMajorSection(n)) break;
                if (!inFigMark) continue;
                // Matches finds every pair in a paragraph, so "1—底座；2—支架" yields both. int.Parse
                // cannot overflow with at most three digits, and the first number seen for a name
                // is kept.
                var ms = Regex.Matches(
                    pp.CleanText, @"(\d{1,3})\s*[—\-:：、]\s*([\u4e00-\u9fff]{1,12})");
                foreach (Match m in ms)
                {
                    string name = m.Groups[2].Value.Trim();
                    int num = int.Parse(m.Groups[1].Value);
                    if (!map.ContainsKey(name)) map[name] = num;
                }
            }
            return map;
        }

        /// <summary>识别「附图标记说明」等标题（与编辑段落格式一致）。</summary>
        private static bool IsFigureMarkSectionTitle(string n)
        {
            // Any normalised text beginning with 附图标记 qualifies, including a heading line that
            // continues with pairs.
            if (string.IsNullOrEmpty(n)) return false;
            return n == "附图标记说明" || n == "附图标记"
                || n.StartsWith("附图标记说明") || n.StartsWith("附图标记");
        }

        /// <summary>
        /// One planned insertion: the matched name, its end offset in CleanText, the text to insert
        /// and the mapped number.
        /// </summary>
        private class InsertPoint
        {
            public string Name;
            public int Pos;
            public string Suffix;
            public int Number;
        }
    }
}
