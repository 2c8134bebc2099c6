/*
 * Runs a set of wording and structure rules over the numbered claims that the parser extracts from
 * a patent document, and returns findings that each carry a paragraph index, an offset range, a
 * severity and a suggestion. Check first builds shared tables over all claims: direct references,
 * multiple-dependency flags, a number-to-claim map, a term canonicalisation map and each claim's
 * transitive ancestors. It then walks the claims in list order and applies the per-claim checks
 * against those tables. Static helpers extract the subject name, cut a referent term out of a 所述
 * phrase, detect dual subjects, and look for a term's earlier introduction in the claim or its
 * ancestors. Offsets in findings are positions in the claim text plus the claim's BodyStartOffset,
 * and where no position is known a finding uses start 0 and length 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PatentDocChecker
{
    public class ClaimChecker : IDocumentChecker
    {
        // 权利要求书用语规范检查（以《专利审查指南》为准）：
        // 1) 权项编号需连续且按顺序出现；
        // 2) 独立权项须含「一种……」类起始及「其特征在于」引导的特征部分；
        // 3) 从属权项须引用编号小于本项的其他权项（不得引用自身/在后/不存在的权项）；
        // 4) 多项从属权项引用之间须用「或」，不得使用「和」；不得引用另一项多项从属权项；
        // 5) 用语检查：「所述」指代须有引用基础（避免不明确）；权利要求不得引用说明书或附图；
        //    实用新型专利权利要求应为产品结构特征、不得包含方法/步骤；
        // 6) 从属权项须写明引用编号及「根据权利要求X所述的……」，且以句号「。」结束。
        // 注意：权利要求以特征对比为主，不检查发明名称，也不对名称与首节法律状态一致性进行检查。

        private const int RareTermThreshold = 1;

        /// <summary>
        /// The tables built before the main loop must cover every claim before any claim is
        /// checked, because a claim can cite a number that appears later in the list, and the
        /// later-reference and dangling-reference checks look such numbers up in refsOf.
        /// </summary>
        public List<Finding> Check(DocumentParser parser)
        {
            var findings = new List<Finding>();
            var claims = parser.ParseClaims();

            // An empty claim list yields exactly one warning on paragraph 1 and skips every other
            // check, so none of the tables below ever has to handle zero claims.
            if (claims.Count == 0)
            {
                findings.Add(new Finding
                {
                    ParagraphIndex = 1,
                    Start = 0,
                    Length = 0,
                    Category = "权利要求书",
                    Severity = "警告",
                    Message = "未检测到「权利要求书」章节或其中没有编号权项",
                    Suggestion = "请确认文档包含「权利要求书」标题，且权项以「1．/1.」这样的编号开头。"
                });
                return findings;
            }

            // 预计算每项引用的权项集合
            var refsOf = new Dictionary<int, HashSet<int>>();
            foreach (var c in claims)
            {
                var refs = new HashSet<int>();
                // References are collected per claim as a set, so repeating a number counts once.
                // Numbers listed after one lead word ("权利要求1或2", "1、2和3") each count.
                // int.Parse can throw on a digit run too long for int.
                foreach (Match m in Regex.Matches(c.Text, @"权利要求\s*(\d+)(?:\s*[或和及、]\s*(\d+))*"))
                    foreach (Group g in new[] { m.Groups[1], m.Groups[2] })
                        foreach (Capture n in g.Captures) refs.Add(int.Parse(n.Value));
                refsOf[c.Number] = refs;
            }

            // 判定多项 / 从属
            var isMultiDep = new Dictionary<int, bool>();
            // A claim counts as multiple dependent when it has two or more distinct referenced
            // numbers, whatever they are. "根据权利要求1或2所述" gives {1, 2} and true, while "权利要求1"
            // written twice gives {1} and false.
            foreach (var c in claims)
                isMultiDep[c.Number] = refsOf[c.Number].Count >= 2;
            // 编号 -> 权项 反查表
            var byNum = new Dictionary<int, ClaimEntry>();
            // When two claims share a number, the later one replaces the earlier one here and in
            // refsOf, so every lookup by number sees only the last claim with that number.
            foreach (var c in claims)
                byNum[c.Number] = c;
            // 规范化术语映射：仅出现一次的长术语 -> 其更常见的前缀术语
            var termCanonMap = BuildTermCanonicalMap(claims);

            // 预计算：追溯每项权利要求所有直接/间接引用的权项（用于显式依赖关系判定）
            var ancestorsOf = new Dictionary<int, HashSet<int>>();
            // A depth-first walk over refsOf gives the transitive closure of each claim's
            // references. The visited set stops cycles, and the claim's own number is never added.
            // A number with no claim of its own is still recorded but not expanded. Example: claim
            // 3 cites 2 and claim 2 cites 1, so ancestorsOf[3] = {2, 1}.
            foreach (var c in claims)
            {
                var visited = new HashSet<int>();
                var stack = new Stack<int>(refsOf[c.Number]);
                while (stack.Count > 0)
                {
                    int n = stack.Pop();
                    if (n == c.Number || visited.Contains(n)) continue;
                    visited.Add(n);
                    if (refsOf.ContainsKey(n))
                        foreach (var a in refsOf[n]) stack.Push(a);
                }
                ancestorsOf[c.Number] = visited;
            }

            // 统计权项编号格式（如「1.」或「1、」或「1 」）
            var formatSet = new HashSet<string>();
            foreach (var c in claims)
            {
                // The suffix is optional, so a number with no suffix is recorded as "（无符号）". The
                // number is read at the start of the claim's first paragraph, since Text holds none.
                var m = Regex.Match(parser.Paragraphs[c.StartParaIndex - 1].CleanText, @"^\s*\d+\s*([.．、)）]?)");
                if (m.Success) formatSet.Add(m.Groups[1].Value.Length == 0 ? "（无符号）" : m.Groups[1].Value);
            }
            // Only a mix of suffixes is reported, and it produces a single hint for the whole
            // claim list on paragraph 1. Claims numbered "1." and "2、" give the set {".", "、"} and
            // one hint.
            if (formatSet.Count > 1)
            {
                findings.Add(new Finding
                {
                    ParagraphIndex = 1,
                    Start = 0,
                    Length = 0,
                    Category = "权利要求书",
                    Severity = "提示",
                    Message = "权项编号书写格式不统一：检测到多种编号后缀 " + string.Join("、", formatSet),
                    Suggestion = "建议统一权项编号写法，如一律用「1.」「2.」或「1、」「2、」。"
                });
            }

            // expected holds the number after the previous claim, not a running count, so a single
            // gap is reported only once. For numbers 1, 2, 4, 5 only claim 4 is flagged (expected
            // 3), and for 1, 2, 2 the second 2 is flagged (expected 3).
            int expected = 1;
            foreach (var c in claims)
            {
                string text = c.Text;
                int num = c.Number;
                // Either feature marker is accepted. GetPreamble and SubjectCore recognise the
                // same two forms.
                bool hasFeaturePart = text.Contains("其特征在于") || text.Contains("其特征是");
                var refs = refsOf[num];
                // Claim 1 counts as independent even when it cites other claims, so it can be both
                // dependent and independent and then goes through both sets of checks.
                bool isDependent = refs.Count > 0;
                // 无引用或第 1 项视为独立权项
                bool isIndependent = !isDependent || num == 1;

                // 1) 编号连续性
                if (num != expected)
                {
                    findings.Add(new Finding
                    {
                        ParagraphIndex = c.StartParaIndex,
                        Start = 0,
                        Length = 0,
                        Category = "权利要求书",
                        Severity = "错误",
                        Message = string.Format("权项编号不连续：期望第 {0} 项，实际为第 {1} 项", expected, num),
                        Suggestion = "检查权项编号是否缺失或重复。"
                    });
                }
                expected = num + 1;

                // 2) 独立权项的特征部分
                if (isIndependent && !hasFeaturePart)
                {
                    findings.Add(new Finding
                    {
                        ParagraphIndex = c.StartParaIndex,
                        Start = c.BodyStartOffset,
                        Length = Math.Min(30, text.Length - c.BodyStartOffset),
                        Category = "权利要求书",
                        Severity = "错误",
                        Message = string.Format("第 {0} 项（独立权项）缺少「其特征在于/其特征是」", num),
                        Suggestion = "独立权利要求应采用「前序部分 + 特征部分」撰写，并用「其特征在于」分隔。"
                    });
                }
                // 2b) 独立权项的主题起始
                if (isIndependent && !text.StartsWith("一种"))
                {
                    // The prefix is tested on the untrimmed text, so leading whitespace before 一种
                    // also triggers this warning.
                    findings.Add(new Finding
                    {
                        ParagraphIndex = c.StartParaIndex,
                        Start = 0,
                        Length = 0,
                        Category = "权利要求书",
                        Severity = "警告",
                        Message = string.Format("第 {0} 项（独立权项）建议以「一种…」开头", num),
                        Suggestion = "独立权利要求通常以「一种……」引导主题名称。"
                    });
                }

                // 3) 从属权项的引用法律约束
                // 3a) 主题一致性：从属权项主题名称应与所引用（第一引用）权项一致（或为其下位概念），
                //     例如引用「装置及系统」时，从属权项不应只写「装置」作为主题名称
                if (isDependent && refs.Count >= 1)
                {
                    // 第一引用 = 引用编号中小于本项的最大编号
                    int refFirst = -1;
                    // The largest referenced number below the current one is taken as the claim to
                    // compare with; for claim 5 citing 1 or 3 that is 3. If every reference is
                    // equal to or above the claim's own number, refFirst stays -1 and the subject
                    // comparison is skipped.
                    foreach (int r in refs)
                    {
                        if (r < num) { if (refFirst < 0 || r > refFirst) refFirst = r; }
                    }
                    if (refFirst > 0 && byNum.ContainsKey(refFirst))
                    {
                        string refCore = SubjectCore(byNum[refFirst].Text);
                        string curCore = SubjectCore(text);
                        // The two SubjectCore results must match exactly. "一种装置及系统，其特征在于…" gives
                        // "装置及系统" and "根据权利要求1所述的装置，…" gives "装置", so the pair is reported. An
                        // empty core on either side skips the check.
                        if (!string.IsNullOrEmpty(refCore) && !string.IsNullOrEmpty(curCore) && refCore != curCore)
                        {
                            findings.Add(new Finding
                            {
                                ParagraphIndex = c.StartParaIndex,
                                Start = 0,
                                Length = 0,
                                Category = "权利要求书",
                                Severity = "警告",
                                Message = string.Format(
                                    "第 {0} 项主题「{1}」与所引用第 {2} 项主题「{3}」不一致",
                                    num, curCore, refFirst, refCore),
                                Suggestion = "从属权利要求的主题名称应与所引用权项的主题名称保持一致，不得省略或变更主题组成部分。例如所引用权项为「装置及系统」，从属权项不能只写「装置」。"
                            });
                        }
                    }
                }
                // 3b) 权项以「所述」开头：该部件可能首次提及即使用「所述」
                if (text.TrimStart().StartsWith("所述"))
                {
                    // 部件名应自身先出现，否则指代不明
                    findings.Add(new Finding
                    {
                        ParagraphIndex = c.StartParaIndex,
                        Start = 0,
                        Length = 0,
                        Category = "权利要求书",
                        Severity = "提示",
                        Message = string.Format("第 {0} 项以「所述」开头，该部件可能系首次提及即使用「所述」", num),
                        Suggestion = "「所述」用于第二次及以后提及某部件，首次出现应直接写部件名称。"
                    });
                }

                // 4) 引用关系校验
                foreach (int r in refs)
                {
                    if (r == num)
                    {
                        // The position is found by searching for 权利要求 directly followed by the
                        // number. If the number was listed after 或 or 、 without its own lead word,
                        // or was separated by a space, the search fails and the finding falls back
                        // to start 0 and length 0. The same lookup is used for the
                        // later-reference, multi-on-multi and dangling findings.
                        int idx = text.IndexOf("权利要求" + r.ToString());
                        findings.Add(new Finding
                        {
                            ParagraphIndex = c.StartParaIndex,
                            Start = idx < 0 ? 0 : idx + c.BodyStartOffset,
                            Length = idx < 0 ? 0 : ("权利要求" + r.ToString()).Length,
                            Category = "权利要求书",
                            Severity = "错误",
                            Message = string.Format("第 {0} 项引用了自身（第 {1} 项）", num, r),
                            Suggestion = "从属权项应引用在前的其他权项，不得引用自身。"
                        });
                    }
                    else if (r > num)
                    {
                        int idx = text.IndexOf("权利要求" + r.ToString());
                        findings.Add(new Finding
                        {
                            ParagraphIndex = c.StartParaIndex,
                            Start = idx < 0 ? 0 : idx + c.BodyStartOffset,
                            Length = idx < 0 ? 0 : ("权利要求" + r.ToString()).Length,
                            Category = "权利要求书",
                            Severity = "错误",
                            Message = string.Format("第 {0} 项引用了在后的第 {1} 项", num, r),
                            Suggestion = "从属权项只能引用编号在前的权项。"
                        });
                    }
                }

                // 5) 多项从属：引用之间应使用「或」，而非「和/及」
                if (isDependent)
                {
                    // The second number may or may not repeat "权利要求". Each "和/及" pair found is
                    // reported on its own.
                    var andRef = Regex.Matches(text, @"权利要求\s*\d+\s*[和及]\s*(?:权利要求)?\s*\d+");
                    foreach (Match m in andRef)
                    {
                        findings.Add(new Finding
                        {
                            ParagraphIndex = c.StartParaIndex,
                            Start = m.Index + c.BodyStartOffset,
                            Length = m.Length,
                            Category = "权利要求书",
                            Severity = "错误",
                            Message = string.Format("第 {0} 项为多项从属权项，引用之间应使用「或」而非「和/及」", num),
                            Suggestion = "多项从属权利要求引用两项以上时，只能以择一方式（用「或」）引用。"
                        });
                    }

                    // 引用另一项多项从属权项为禁止
                    if (isMultiDep.TryGetValue(num, out bool thisIsMulti) && thisIsMulti)
                    {
                        // The break below means at most one referenced multiple dependent claim is
                        // reported per claim, namely the first one met while enumerating the set.
                        // A number that has no claim is absent from isMultiDep, so it is never
                        // treated as multiple dependent.
                        foreach (int r in refs)
                        {
                            if (r != num && isMultiDep.ContainsKey(r) && isMultiDep[r])
                            {
                                int idx = text.IndexOf("权利要求" + r.ToString());
                                findings.Add(new Finding
                                {
                                    ParagraphIndex = c.StartParaIndex,
                                    Start = idx < 0 ? 0 : idx + c.BodyStartOffset,
                                    Length = idx < 0 ? 0 : ("权利要求" + r.ToString()).Length,
                                    Category = "权利要求书",
                                    Severity = "错误",
                                    Message = string.Format("第 {0} 项为多项从属权项，不得引用另一项多项从属权项（第 {1} 项）", num, r),
                                    Suggestion = "审查指南规定：多项从属权利要求不得作为另一项多项从属权利要求的引用基础。"
                                });
                                break;
                            }
                        }
                    }
                }

                // 6) 用语与规范检查
                {
                    // 6a) 实用新型专利的权利要求应限定产品的形状、构造，不应包含方法/步骤
                    if (parser.DocType == "实用新型" && hasFeaturePart)
                    {
                        // Every alternative after the first two also contains 方法 or 步骤, so any
                        // occurrence of either word triggers this finding. It applies only to
                        // utility-model documents and only to claims that have a feature part.
                        if (Regex.IsMatch(text, @"方法|步骤|以下.*步骤|所述方法|包括以下步骤"))
                        {
                            // The highlight starts at the first 方法, or else the first 步骤, or else
                            // 0. Because idx is never negative after these lines, the length is
                            // always two characters.
                            int idx = text.IndexOf("方法");
                            if (idx < 0) idx = text.IndexOf("步骤");
                            if (idx < 0) idx = 0;
                            findings.Add(new Finding
                            {
                                ParagraphIndex = c.StartParaIndex,
                                Start = idx + c.BodyStartOffset,
                                Length = idx >= 0 ? "方法".Length : 0,
                                Category = "权利要求书",
                                Severity = "错误",
                                Message = string.Format("第 {0} 项疑似包含方法/步骤限定，实用新型仅保护产品", num),
                                Suggestion = "实用新型专利权利要求应限定产品的形状、构造，避免方法步骤类限定。"
                            });
                        }
                    }

                    // 6b) 从属权项应至少使用「根据权利要求X所述」引用，否则无从属关系
                    //     仅对编号 > 1 的权项检查（第1项通常为独立权项）
                    if (num > 1 && !isDependent)
                    {
                        // A claim numbered above 1 with no detected reference gets this warning.
                        // It also counts as independent under the rule above, so the
                        // independent-claim checks run on it too.
                        findings.Add(new Finding
                        {
                            ParagraphIndex = c.StartParaIndex,
                            Start = 0,
                            Length = 0,
                            Category = "权利要求书",
                            Severity = "警告",
                            Message = string.Format("第 {0} 项疑似为从属权项，但未发现「根据权利要求X所述」引用", num),
                            Suggestion = "从属权利要求应写明引用编号及「根据权利要求X所述的…」。"
                        });
                    }

                    // 标点规范检查（每条权利要求均需进行）
                    CheckPunctuation(c, findings);

                    // 6d) 每一项权利要求结尾应以句号「。」结束
                    {
                        // Trailing whitespace is ignored, and an empty or all-whitespace claim
                        // text skips the check.
                        string trimmedEnd = text.TrimEnd();
                        if (trimmedEnd.Length > 0 && trimmedEnd[trimmedEnd.Length - 1] != '。')
                        {
                            findings.Add(new Finding
                            {
                                ParagraphIndex = c.StartParaIndex,
                                Start = 0,
                                Length = 0,
                                Category = "权利要求书",
                                Severity = "警告",
                                Message = string.Format("第 {0} 项结尾应以句号「。」结束", num),
                                Suggestion = "每一项权利要求结尾应使用句号。"
                            });
                        }
                    }

                    // 6e) 单一性：独立权项不得包含两个主题（如方法 + 产品；
                    //     或两个不同产品类型如装置与系统 / 设备与设施 等）
                    {
                        // hasDual is computed for every claim but reported only for independent
                        // ones. For dependent claims it still matters, because it suppresses the
                        // weaker conjunction hint below, so one subject problem yields at most one
                        // of these two findings.
                        bool hasDual = HasDualSubject(text);
                        if (isIndependent && hasDual)
                        {
                            findings.Add(new Finding
                            {
                                ParagraphIndex = c.StartParaIndex,
                                Start = 0,
                                Length = 0,
                                Category = "权利要求书",
                                Severity = "错误",
                                Message = string.Format("第 {0} 项（独立权项）疑似包含两个主题（如方法 与 产品，或两种产品类型如装置与系统等并列）", num),
                                Suggestion = "每条独立权利要求应当仅有一个主题。方法类与产品类、或两个不同产品类（系统、装置、设备、机构、模块等）应分别作为独立权利要求撰写，不宜并入同一条。"
                            });
                        }
                        // 6f) 名称中的连接词（从属或独立）：疑似含多个主题
                        if (!hasDual && PreambleHasConjunction(text))
                        {
                            findings.Add(new Finding
                            {
                                ParagraphIndex = c.StartParaIndex,
                                Start = 0,
                                Length = 0,
                                Category = "权利要求书",
                                Severity = "提示",
                                Message = string.Format("第 {0} 项主题名称中含「和/及/以及/、」，疑似包含多个主题", num),
                                Suggestion = "请确认该权项是否仅含一个主题。若主题名称中出现连接词（如「装置及系统」「手机及电脑的…」），通常意味着并列了多个主题，建议拆分为多项权利要求或合并表述。"
                            });
                        }
                    }

                    // 6g) 「所述」指代：存在引用基础的情形（放宽指代判断，减少误报）：
                    //     若部件名没有先于本次使用处出现，但已在当前权利要求先前出现，或被
                    //     其所引用（直接/间接）的任一权利要求定义过，则视为引用基础存在，
                    //     不报「缺少指代基础」；否则才报错误。若引用基础存在但所引处以
                    //     更长的「第…」名称引入，则提示使用完整名称。
                    {
                        // seen holds the terms already reported in this claim, so each term gets
                        // at most one missing-basis error or one shorter-name hint per claim.
                        // Terms that pass without a finding are not added, so they are checked
                        // again at each later occurrence.
                        var seen = new HashSet<string>();
                        // 「所述[的]X」可带修饰，如「所述托架的一侧侧壁」「所述的托架」「所述托架上的相同角度把手」
                        foreach (Match m in Regex.Matches(text, "所述(?:的)?([^，。；、（）()\\s和及与的之]+)"))
                        {
                            // The raw capture is first cut by SplitTerm. If the result is a rare
                            // longer term, it is then replaced by its more frequent prefix; for
                            // example "所述托架板" is judged as "托架" when the map holds that pair. The
                            // replacement is still a prefix of the raw capture, so pos stays a
                            // valid start for the earlier-occurrence search.
                            string term = SplitTerm(m.Groups[1].Value);
                            // 1) 术语归一：仅出现一次的长术语统一到其更常见的前缀术语
                            string canon;
                            if (termCanonMap.TryGetValue(term, out canon)) term = canon;
                            // Empty and already reported terms are dropped first. The next line
                            // then drops 所述 used inside the claim's own reference phrase: when
                            // everything between 权利要求 and 所述 is digits, spaces or the listed
                            // joiners, as in "根据权利要求1或2所述的装置", the occurrence is not treated as a
                            // referent.
                            if (string.IsNullOrEmpty(term) || seen.Contains(term)) continue;
                            // 跳过「根据权利要求X所述」本身的引用用语
                            if (Regex.IsMatch(text.Substring(0, m.Index), @"权利要求\s*[任一项至\d\s、，,或\-—－~～]*$")) continue;
                            // pos is where the name begins right after 所述, so only earlier
                            // occurrences in this claim can supply the basis, while referenced
                            // claims are searched over their whole text. Example: claim 2 cites
                            // claim 1, and claim 1 contains "托架" outside a 所述 phrase, so "所述托架" in
                            // claim 2 has a basis.
                            int pos = m.Groups[1].Index; // 「所述」后部件名起始位置
                            bool owned = IsTermIntroduced(term, text, pos)
                                         || IsTermIntroducedInRefs(term,
                                             ancestorsOf.ContainsKey(num) ? ancestorsOf[num] : null, byNum);
                            if (!owned)
                            {
                                // 2) 指代不明：未在本项及引用链中出现
                                if (seen.Contains(term)) continue;
                                seen.Add(term);
                                findings.Add(new Finding
                                {
                                    ParagraphIndex = c.StartParaIndex,
                                    Start = m.Index + c.BodyStartOffset,
                                    Length = m.Length,
                                    Category = "权利要求书",
                                    Severity = "错误",
                                    Message = string.Format(
                                        "第 {0} 项中「所述{1}」缺少引用基础", num, term),
                                    Suggestion = string.Format(
                                        "「所述」用于指代已在先提及的技术特征。请确认「{0}」在本权项中先于此处出现，或在所引用（直接/间接）的权利要求中已被首次引入；否则应去掉「所述」或补充首次引入。", term)
                                });
                            }
                            else
                            {
                                // 3) 引用基础存在但名称不完整（短省略）→ 提示完整类型名
                                string longer = FindLongerTerm(term, text,
                                    ancestorsOf.ContainsKey(num) ? ancestorsOf[num] : null, byNum);
                                // A hint is given only when the longest run found begins with 第.
                                // Runs are maximal stretches of CJK characters and usually span a
                                // whole clause, so this fires when such a clause starts with an
                                // ordinal name and contains the term.
                                if (longer != null && longer.StartsWith("第"))
                                {
                                    if (!seen.Contains(term))
                                    {
                                        seen.Add(term);
                                        findings.Add(new Finding
                                        {
                                            ParagraphIndex = c.StartParaIndex,
                                            Start = m.Index + c.BodyStartOffset,
                                            Length = m.Length,
                                            Category = "权利要求书",
                                            Severity = "提示",
                                            Message = string.Format(
                                                "第 {0} 项中「所述{1}」疑似省略了完整特征名（首次引入为「{2}」）",
                                                num, term, longer),
                                            Suggestion = string.Format(
                                                "「所述」后应接完整的技术特征名称。建议统一写为「所述{0}」，避免仅用后缀（如「把手」）导致指代不清。", longer)
                                        });
                                    }
                                }
                            }
                        }
                    }
                    // 6e) 悬空引用（引用了不存在的权项）
                    foreach (int r in refs)
                    {
                        // A reference is dangling when no claim carries that number. Self
                        // references are excluded here, but a later number with no claim is
                        // reported both here and by the later-reference check above.
                        if (r != num && !refsOf.ContainsKey(r))
                        {
                            int ridx = text.IndexOf("权利要求" + r.ToString());
                            findings.Add(new Finding
                            {
                                ParagraphIndex = c.StartParaIndex,
                                Start = ridx < 0 ? 0 : ridx + c.BodyStartOffset,
                                Length = ridx < 0 ? 0 : ("权利要求" + r.ToString()).Length,
                                Category = "权利要求书",
                                Severity = "错误",
                                Message = string.Format("第 {0} 项引用了不存在的第 {1} 项（悬空引用）", num, r),
                                Suggestion = "请确认所引用的权项编号是否存在，或修正编号使其连续。"
                            });
                        }
                    }

                    // 6f) 权利要求不得引用说明书或附图（如「如图1所示」「见说明书」）
                    if (Regex.IsMatch(text, @"(如图|见图|参照图|结合图|说明书附图|图\s*\d+\s*(所示|中|上))|见说明书|如说明书|参见说明书"))
                    {
                        // Wording such as 如图, 见图, or 图 followed by a number and 所示/中/上 triggers
                        // this finding, as do references to the description. A claim gets at most
                        // one finding, with no position.
                        findings.Add(new Finding
                        {
                            ParagraphIndex = c.StartParaIndex,
                            Start = 0,
                            Length = 0,
                            Category = "权利要求书",
                            Severity = "错误",
                            Message = string.Format("第 {0} 项疑似引用了说明书或附图（如「如图X所示」）", num),
                            Suggestion = "权利要求书应当清楚、完整地限定技术方案，不得引用说明书或附图；附图标记应以括号形式标注，如「处理器（100）」。"
                        });
                    }

                    // 6g) 主题名称简单性检查（主题提取失败或过短时提示）
                    {
                        // SubjectCore runs on every claim, so for a dependent claim the reference
                        // prefix is stripped first: "根据权利要求1所述的装置，" gives "装置", length 2, and no
                        // hint. A result shorter than two characters, including nothing before the
                        // first comma, gives the hint.
                        string subj = SubjectCore(text);
                        if (subj.Length < 2)
                        {
                            findings.Add(new Finding
                            {
                                ParagraphIndex = c.StartParaIndex,
                                Start = 0,
                                Length = 0,
                                Category = "权利要求书",
                                Severity = "提示",
                                Message = string.Format("第 {0} 项主题名称疑似缺失或过短（提取到：「{1}」）", num, subj),
                                Suggestion = "每条权利要求应写明主题名称，如「一种XX装置」「一种XX方法」。"
                            });
                        }
                    }

                    // 6h) 不确定用语检查（大约/可能/优选等）
                    {
                        // Because of the break, only the earliest matching word is reported, with
                        // its position.
                        foreach (Match m in Regex.Matches(text, @"(大约|可能|优选|较佳|大致|差不多|若干|左右)"))
                        {
                            findings.Add(new Finding
                            {
                                ParagraphIndex = c.StartParaIndex,
                                Start = m.Index + c.BodyStartOffset,
                                Length = m.Length,
                                Category = "权利要求书",
                                Severity = "提示",
                                Message = string.Format("第 {0} 项出现不确定用语「{1}」", num, m.Value),
                                Suggestion = "权利要求应当清楚、准确地限定保护范围，建议避免「大约/可能/优选」等不确定用语；若确需择一，应在从属权项中明确限定。"
                            });
                            break; // 每项只提示一次
                        }
                    }
                }
            }

            // The findings come in order: the format hint first, if any, then each claim's
            // findings in claim order, grouped by check.
            return findings;
        }
        /// <summary>
        /// 标点规范检查（适用于所有权利要求）：
        /// - 不得出现相邻重复标点（如「；；」「，，」「。。」）
        /// - 不得出现冲突标点组合（如「；。」「，。」「；，」）
        /// - 圆括号/方括号应成对出现
        /// </summary>
        private void CheckPunctuation(ClaimEntry c, List<Finding> findings)
        {
            // Punctuation findings place matches as positions in the claim text shifted by
            // BodyStartOffset, the same convention used in Check.
            string text = c.Text;
            int num = c.Number;
            // 标点集合（全角 + 半角）
            string PUNCT = @"[。，；：？！、.,;:!？！]";
            // 1) 相邻重复标点（如「；；」「，，」「。。」）
            foreach (Match m in Regex.Matches(text, "(" + PUNCT + @")\1+"))
            {
                // The backreference matches a run of one repeated mark, so "；；；" is reported once
                // as a three-character match. Different marks in a row are left to the next
                // pattern.
                findings.Add(new Finding
                {
                    ParagraphIndex = c.StartParaIndex,
                    Start = m.Index + c.BodyStartOffset,
                    Length = m.Length,
                    Category = "权利要求书",
                    Severity = "错误",
                    Message = string.Format("第 {0} 项出现相邻重复标点「{1}」", num, m.Value),
                    Suggestion = "请删除多余标点，保留一个正确的句号/分号/逗号。"
                });
            }
            // 2) 冲突标点组合（分号紧接逗号/句号，或逗号紧接句号等）
            foreach (Match m in Regex.Matches(text, @"([；，.,;:])(?!\1)[。，；.,;:]"))
            {
                // The first mark must be a comma, semicolon, colon or half-width full stop, and
                // the second must differ from it. So "；。" and "，；" are reported, while "。，" is
                // not, because the full-width full stop never starts a pair. A run such as "；；。"
                // gives both a repeat finding and a conflict finding.
                findings.Add(new Finding
                {
                    ParagraphIndex = c.StartParaIndex,
                    Start = m.Index + c.BodyStartOffset,
                    Length = m.Length,
                    Category = "权利要求书",
                    Severity = "错误",
                    Message = string.Format("第 {0} 项出现冲突标点组合「{1}」", num, m.Value),
                    Suggestion = "请检查分号、逗号与句号的连用，避免连续或冗余标点。"
                });
            }
            // 3) 圆括号成对检查
            if (Count(text, '（') != Count(text, '）'))
                findings.Add(new Finding
                {
                    ParagraphIndex = c.StartParaIndex,
                    Start = 0,
                    Length = 0,
                    Category = "权利要求书",
                    Severity = "提示",
                    Message = string.Format("第 {0} 项圆括号「（ ）」未配对，请检查是否漏写或多余", num),
                    Suggestion = "权利要求中标号括号应成对出现，请核对全文。"
                });
            // 4) 方括号成对检查
            if (Count(text, '[') != Count(text, ']'))
                findings.Add(new Finding
                {
                    ParagraphIndex = c.StartParaIndex,
                    Start = 0,
                    Length = 0,
                    Category = "权利要求书",
                    Severity = "提示",
                    Message = string.Format("第 {0} 项方括号「[ ]」未配对，请检查是否漏写或多余", num),
                    Suggestion = "请核对方括号是否成对出现。"
                });
        }
        /// <summary>
        /// Only totals are compared by the callers, so "）（" counts as balanced. Round brackets are
        /// counted in their full-width form and square brackets in their half-width form only.
        /// </summary>
        private static int Count(string s, char c)
        {
            int n = 0;
            foreach (char x in s) if (x == c) n++;
            return n;
        }
        /// <summary>取「其特征在于」之前的主题名称（可能含「根据权利要求X所述的…」前缀）。</summary>
        private static string GetPreamble(string t)
        {
            // The first 其特征在于 wins, and 其特征是 is tried only when it is absent. With neither marker,
            // the whole text is the preamble, so checks based on it see the entire claim.
            int idx = t.IndexOf("其特征在于");
            if (idx < 0) idx = t.IndexOf("其特征是");
            if (idx >= 0) return t.Substring(0, idx);
            return t;
        }
        /// <summary>核心主题词：剥离「根据权利要求X所述的」「一种」并截至逗号/句号/其特征在于。</summary>
        private static string SubjectCore(string t)
        {
            // "根据权利要求1或2所述的固定装置，其特征在于…" loses its reference prefix and becomes "固定装置，其特征在于…", and
            // "一种托架，…" loses the leading 一种. After the reference prefix, at most one of 一种 or 所述
            // is removed, and only at the very start.
            string s = Regex.Replace(t, @"^根据权利要求\s*[任一项\d\s、，,或\-—－~～]+\s*所述的?", "");
            s = Regex.Replace(s, @"^(一种|所述)", "");
            // The cut is at the first full-width comma. The full stop is tried before the feature
            // phrases, so in a claim with no comma that ends with 。, the core runs up to that full
            // stop and can include 其特征在于.
            int cut = s.IndexOf('，');
            if (cut < 0) cut = s.IndexOf('。');
            if (cut < 0) cut = s.IndexOf("其特征在于");
            if (cut < 0) cut = s.IndexOf("其特征是");
            if (cut >= 0) s = s.Substring(0, cut);
            return s.Trim();
        }

        /// <summary>
        /// 截断术语用的常见方位词/修饰词/动词，
        /// 便于把「托架的一侧侧壁」「托架的侧边」都归一到同一术语「托架」。
        /// </summary>
        private static readonly string[] TermBreaks = new[] {
            "之间", "入口处", "出口处", "入口", "出口", "周边", "附近", "方向", "一侧", "两侧",
            "内", "外", "上", "下", "中", "间", "端", "侧", "顶", "底", "壁", "口", "处", "位", "呈", "设",
            "有", "包", "位", "连", "具", "形", "用", "为", "是", "在", "由", "使", "将", "当", "通", "过", "于", "同", "时", "并", "其", "该",
            "也", "均", "还", "又", "即", "则"
        };
        // 由长到短排序（SplitTerm 取文中最早出现的断词处截断）
        private static readonly string[] SortedTermBreaks = TermBreaks.Distinct().OrderByDescending(x => x.Length).ToArray();

        // -- 单一性检测（独立权项不得含两个主题）辅助方法 --------------------------
        /// <summary>
        /// 判断权项是否包含两个主题：如「方法」与「产品」并列，
        /// 或两个不同产品类型（装置|系统|设备|机构|模块|单元|组件|电路 等）
        /// 以连接词（及|和|与|以及|、）并列出现，如「装置及系统」「装置与系统」。
        /// </summary>
        private static bool HasDualSubject(string t)
        {
            // Only the preamble is searched, so product or method words in the feature part never
            // count. Each pattern allows up to 12 arbitrary characters on each side of the
            // conjunction.
            string pre = GetPreamble(t);
            string M = @"(方法|工艺)";
            string P = @"(系统|装置|设备|机构|模块|单元|组件|电路|芯片|终端|存储介质|平台|网络|结构|构件|器件)";
            string CONJ = @"(及|和|与|以及|、|且|及其|和/或)";
            // In "一种图像处理方法及装置", 方法, 及 and 装置 match the first pattern, so the claim is dual. The
            // reverse order, a product word before a method word, is caught by the second pattern.
            if (Regex.IsMatch(pre, M + @".{0,12}" + CONJ + @".{0,12}" + P)) return true;
            if (Regex.IsMatch(pre, P + @".{0,12}" + CONJ + @".{0,12}" + M)) return true;
            // 两个不同产品类型以连接词并列（如「装置及系统」）；两侧产品词相同则不计为多主题
            string PN = "(?:系统|装置|设备|机构|模块|单元|组件|电路|芯片|终端|存储介质|平台|网络|结构|构件|器件)";
            // Matches are scanned left to right without overlap, and the first pair of differing
            // product words returns true. "装置及系统" is dual, while "装置与装置" is not.
            foreach (Match m in Regex.Matches(pre, "(?<p1>" + PN + @").{0,12}" + CONJ + @".{0,12}(?<p2>" + PN + ")"))
            {
                string left = m.Groups["p1"].Value;
                string right = m.Groups["p2"].Value;
                if (left != right) return true;
            }
            return false;
        }
        /// <summary>（疑似）包含多个主题：「和/及/以及/、」连接两个名词短语。</summary>
        private static bool PreambleHasConjunction(string t)
        {
            // Only the subject core is tested, so conjunctions in a reference prefix or after the
            // first comma are ignored. "一种手机及电脑的支架，…" gives the core "手机及电脑的支架" and returns true.
            string core = SubjectCore(t);
            return core.Contains("和") || core.Contains("及") || core.Contains("以及") || core.Contains("、");
        }

        /// <summary>
        /// 从「所述X…」中截取一个可能的部件术语：遇常见修饰词/方位词/动词即止，
        /// 例如 「所述托架的一侧侧壁」→「托架」，「所述固定块一端设有…」→「固定块」。
        /// </summary>
        private static string SplitTerm(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return raw;
            // Everything from the first 的 or 之 onward is dropped. If that leaves nothing because
            // the input starts with one of them, the whole input is kept.
            string s = Regex.Split(raw, @"[的之]")[0];
            if (string.IsNullOrEmpty(s)) s = raw;
            int cut = -1;
            // Each break is located by its first occurrence only, so a break sitting at index 0 is
            // ignored for the whole term even if it appears again later. "上盖上端" is cut at "端" to
            // "上盖上".
            foreach (var b in SortedTermBreaks)
            {
                int i = s.IndexOf(b);
                // Only a break found at index 1 or later can cut, so at least one character
                // remains. The earliest such break wins. Example: in "托架侧壁", "侧" at index 2 cuts
                // it to "托架".
                if (i > 0 && (cut < 0 || i < cut)) cut = i; // 至少留 1 字
            }
            if (cut > 0) s = s.Substring(0, cut);
            return s.Trim();
        }

        /// <summary>判断术语是否在指定位置之前在文中出现（排除紧跟「所述」之后的指代用法）。</summary>
        private static bool IsTermIntroduced(string term, string text, int beforePos)
        {
            if (string.IsNullOrEmpty(term)) return false;
            // Occurrences are visited left to right, in steps of the term's length, while they
            // start before beforePos. The first one not directly preceded by the two characters 所述
            // returns true. Only those two characters are examined, so an occurrence after 所述的
            // counts as an introduction.
            for (int i = text.IndexOf(term); i >= 0 && i < beforePos; i = text.IndexOf(term, i + term.Length))
            {
                if (i < 2 || !(text[i - 2] == '所' && text[i - 1] == '述')) return true;
            }
            return false;
        }

        /// <summary>判断术语是否在被引用（直接/间接）的任一权利要求中首次引入。</summary>
        private static bool IsTermIntroducedInRefs(string term, HashSet<int> refs,
            Dictionary<int, ClaimEntry> byNum)
        {
            // A null set, meaning the claim has no ancestors entry, means no referenced claim can
            // supply a basis. Numbers that have no claim are skipped.
            if (refs == null) return false;
            foreach (int r in refs)
            {
                if (!byNum.ContainsKey(r)) continue;
                string rt = byNum[r].Text;
                // beforePos is the whole text length, so any qualifying occurrence anywhere in a
                // referenced claim counts.
                if (IsTermIntroduced(term, rt, rt.Length)) return true;
            }
            return false;
        }

        /// <summary>
        /// 兜底：若「所述」后的术语包含于某个更长名称中（如本项或所引权项中先提及「相同角度把手」，
        /// 当前处写「所述把手」），则返回最长的该名称。
        /// </summary>
        private static string FindLongerTerm(string term, string text, HashSet<int> refs,
            Dictionary<int, ClaimEntry> byNum)
        {
            string best = null;
            // 在一段文本中收集包含 term 且更长的连续中文术语，并跳过含「所述」的项
            Action<string> scan = (s) =>
            {
                // Runs are maximal stretches of characters in the basic CJK block, so digits,
                // Latin letters and full-width punctuation end a run. The longest run that
                // contains the term and is longer than it wins, across all scanned texts.
                foreach (Match m in Regex.Matches(s, @"[\u4e00-\u9fff]{2,}"))
                {
                    string t = m.Value;
                    if (t.Contains("所述")) continue;        // 跳过「所述」前缀项
                    if (t.Contains(term) && t.Length > term.Length)
                    {
                        if (best == null || t.Length > best.Length) best = t; // 取最长
                    }
                }
            };
            // The current claim is scanned over its whole text, not only the part before the
            // usage, followed by each ancestor. The result stays null when no run qualifies.
            scan(text);
            if (refs != null)
                foreach (int r in refs)
                    if (byNum.ContainsKey(r)) scan(byNum[r].Text);
            return best;
        }

        /// <summary>
        /// 构建术语规范化表：若某术语在全文仅出现一次，且它以另一出现次数更多的较短术语开头，
        /// 则将其归一到该较短术语（取最长的此类前缀），避免「所述」指代不明的误报。
        /// </summary>
        private static Dictionary<string, string> BuildTermCanonicalMap(List<ClaimEntry> claims)
        {
            // 1) 收集所有「所述X」截取出的术语
            var terms = new HashSet<string>();
            // Terms are gathered from every 所述 phrase in every claim, including those inside
            // reference phrases. Only terms of at least two characters are kept, each stored once.
            foreach (var c in claims)
            {
                foreach (Match m in Regex.Matches(c.Text, "所述(?:的)?([^，。；、（）()\\s和及与的之]+)"))
                {
                    string t = SplitTerm(m.Groups[1].Value);
                    if (!string.IsNullOrEmpty(t) && t.Length >= 2) terms.Add(t);
                }
            }
            // 2) 统计全文出现次数
            var sb = new StringBuilder();
            // Claim texts are joined with no separator and counted with ordinal, non-overlapping
            // search. A shorter term's count therefore includes its appearances inside longer
            // terms.
            foreach (var c in claims) sb.Append(c.Text);
            string fullText = sb.ToString();
            var cnt = new Dictionary<string, int>(terms.Count);
            foreach (var t in terms)
            {
                int n = 0; int idx = 0;
                while ((idx = fullText.IndexOf(t, idx, StringComparison.Ordinal)) >= 0) { n++; idx += t.Length; }
                cnt[t] = n;
            }
            // 3) 仅出现1次、且以出现更多的较短术语开头 → 归一到该较短术语
            var canon = new Dictionary<string, string>();
            foreach (var t in terms)
            {
                // Only terms seen at most RareTermThreshold times, that is once, are mapped. Each
                // term was taken from the text, so its count is at least one.
                if (cnt[t] > RareTermThreshold) continue;
                string longest = null;
                foreach (var u in terms)
                {
                    if (u == t || u.Length >= t.Length || u.Length < 2) continue;
                    // The prefix must be strictly more frequent, and the longest such prefix wins.
                    // If "托架" is counted 5 times and "托架板" once, the map gets canon["托架板"] = "托架".
                    // A prefix's count already includes the longer term's occurrence, so any
                    // prefix that also appears elsewhere qualifies.
                    if (t.StartsWith(u, StringComparison.Ordinal) && cnt[u] > cnt[t])
                    {
                        if (longest == null || u.Length > longest.Length) longest = u;
                    }
                }
                // The map is one level deep: Check does not look a mapped value up again.
                if (longest != null) canon[t] = longest;
            }
            return canon;
        }
    }
}
