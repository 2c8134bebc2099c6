/*
 * Checks how a patent document names itself and its subject. Unlike the structure checks, many of
 * its findings point to an exact character span. Check first runs three paragraph-by-paragraph
 * scans that need no claims: mixed 发明 and 实用新型 self-reference, broken 本实用 and 本明 prefixes, and
 * vague 约 or 大约 limits. Only when the parser yields claims does it test the first claim's 一种 name
 * for redundant words and compare it with a short 一种 paragraph found before the claims heading.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PatentDocChecker
{
    /// <summary>
    /// 术语一致性 / 保护范围检查器。
    ///   - 权利要求首项名称含冗余词（专利/新型/技术）
    ///   - 名称与权项主题名称不一致
    ///   - 全文「自称」使用混乱（发明/本发明/本明/实用新型/本实用新型）
    ///   - '本实用'后未接'新型'、'本明'后未接'发明'
    ///   - 数值限定模糊（约/大约）可能导致保护范围不确定
    /// </summary>
    public class TerminologyChecker : IDocumentChecker
    {
        public List<Finding> Check(DocumentParser parser)
        {
            var findings = new List<Finding>();
            var claims = parser.ParseClaims();

            // 自称与数值限定检查（不依赖权项，故先做）
            CheckSelfReference(parser, findings);
            CheckSelfPrefix(parser, findings);
            CheckVague(parser, findings);

            if (claims.Count > 0)
            {
                string firstName = claims[0].Text;
                // 名称含冗余词
                var m = Regex.Match(firstName, @"一种([^，。；、：\s]{1,40})");
                if (m.Success)
                {
                    string name = m.Groups[1].Value;
                    // Words are tried in this order, and the loop stops at the first one the name
                    // contains, so each document gets at most one redundancy warning.
                    foreach (var sw in new[] { "专利", "新型", "实用新型专利", "发明专利", "技术" })
                    {
                        if (name.Contains(sw))
                        {
                            findings.Add(Make(claims[0].StartParaIndex, 0, 0, "名称", "警告",
                                $"名称疑似含冗余词「{sw}」（名称：{name}）",
                                "名称应直接体现技术方案主题，避免「专利/新型/技术」等冗余表述。"));
                            break;
                        }
                    }
                }

                // 名称与权项（说明书/发明名称）的一致性
                int nameIdx = FindNameParagraph(parser);
                if (nameIdx >= 0)
                {
                    // nameIdx is an Index, so the text is read at list position nameIdx - 1. The
                    // longer labels are removed before the bare 名称, so 发明名称 does not leave a stray
                    // 发明 behind; leading colons are trimmed afterwards.
                    string spec = parser.Paragraphs[nameIdx - 1].CleanText
                        .Replace("发明名称", "").Replace("实用新型名称", "").Replace("名称", "")
                        .Trim().TrimStart('：', ':').Trim();
                    string coreSpec = ExtractCore(spec);
                    string coreClaim = ExtractCore(firstName);
                    // Either core containing the other counts as consistent. Example: 「一种电池散热装置」
                    // against a claim starting 「一种散热装置，其特征在于」 gives 电池散热装置 and 散热装置, which pass.
                    if (!string.IsNullOrEmpty(coreSpec) && !string.IsNullOrEmpty(coreClaim) &&
                        !coreSpec.Contains(coreClaim) && !coreClaim.Contains(coreSpec))
                    {
                        findings.Add(Make(nameIdx, 0, 0, "名称", "提示",
                            $"名称「{spec}」与权项主题「{coreClaim}」可能不一致",
                            "请确认发明/实用新型名称与权利要求主题名称一致。"));
                    }
                }
            }

            return findings;
        }

        /// <summary>
        /// Searches only above the first paragraph whose normalized text is exactly 权利要求书 or 权利要求,
        /// or the whole document when there is none. Returns the Index of the first paragraph whose
        /// trimmed text contains 一种 and is 6 to 40 characters long, or -1 when none fits.
        /// </summary>
        private static int FindNameParagraph(DocumentParser parser)
        {
            int claimIdx = -1;
            foreach (var pp in parser.Paragraphs)
            {
                if (pp.NormText == "权利要求书" || pp.NormText == "权利要求") { claimIdx = pp.Index; break; }
            }
            // 在权利要求之前（或全部之前）寻找名称段
            foreach (var pp in parser.Paragraphs)
            {
                if (claimIdx > 0 && pp.Index >= claimIdx) break;
                string t = pp.CleanText.Trim();
                if (t.Contains("一种") && t.Length <= 40 && t.Length >= 6)
                    return pp.Index;
            }
            return -1;
        }

        /// <summary>
        /// Takes the text after the first 一种, up to the first punctuation mark or the end. Without
        /// 一种, it returns everything before the last 的: 「用于电池的外壳」 gives 用于电池. When 的 is absent or
        /// comes first, it returns the whole string.
        /// </summary>
        private static string ExtractCore(string s)
        {
            var m = Regex.Match(s, @"一种(.+?)(?:[，。；、：]|$)");
            if (m.Success) return m.Groups[1].Value;
            int i = s.LastIndexOf('的');
            return i > 0 ? s.Substring(0, i) : s;
        }

        /// <summary>
        /// 专利自称使用混乱检测。
        ///   同时使用 发明/本发明 与 实用新型 —— 类型自称不统一，错误，
        ///   在两类自称各自首次出现处报出。
        ///   （「发明人」不计为自称）
        /// </summary>
        private void CheckSelfReference(DocumentParser parser, List<Finding> findings)
        {
            bool hasInvent = false, hasUtility = false;
            int invIdx = -1;
            int invStart = 0, invLen = 2;
            int utilIdx = -1;
            int utilStart = 0, utilLen = 4;

            foreach (var pp in parser.Paragraphs)
            {
                string t = pp.CleanText;
                bool inv = false;
                // 本发明 takes precedence. Only when it is absent is a bare 发明 searched for, skipping
                // each one directly followed by 人 so that 发明人 does not count.
                int selfIdx = t.IndexOf("本发明");
                int bareIdx = -1;
                if (selfIdx >= 0) inv = true;
                else
                {
                    int search = t.IndexOf("发明");
                    while (search >= 0)
                    {
                        if (search + 2 < t.Length && t[search + 2] == '人')
                        {
                            search = t.IndexOf("发明", search + 2);
                            continue;
                        }
                        inv = true;
                        bareIdx = search;
                        break;
                    }
                }
                bool util = t.Contains("实用新型");

                if (inv) hasInvent = true;
                if (util) hasUtility = true;

                // Only the first paragraph of each kind is recorded, with the span of 本发明 (3
                // characters), a bare 发明 (2) or 实用新型 (4). These spans are used only when both
                // kinds occur.
                if (inv && invIdx < 0)
                {
                    invIdx = pp.Index;
                    invStart = selfIdx >= 0 ? selfIdx : bareIdx;
                    invLen = (selfIdx >= 0) ? 3 : 2;
                }
                if (util && utilIdx < 0)
                {
                    utilIdx = pp.Index;
                    utilStart = t.IndexOf("实用新型");
                    utilLen = 4;
                }
            }

            // 发明类 与 实用新型类自称混用 —— 两类自称的首次出现处各报一次
            if (hasInvent && hasUtility)
            {
                findings.Add(Make(invIdx, invStart, invLen, "自称规范", "错误",
                    "此处出现「发明」类自称，但全文同时含「实用新型」类自称，专利类型自称应当统一。",
                    "请确认本文是发明专利还是实用新型专利，并统一全文自称：发明专利用「本发明」，实用新型专利用「本实用新型」。"));
                findings.Add(Make(utilIdx, utilStart, utilLen, "自称规范", "错误",
                    "此处出现「实用新型」类自称，但全文同时含「发明」类自称，专利类型自称应当统一。",
                    "请确认本文是发明专利还是实用新型专利，并统一全文自称：发明专利用「本发明」，实用新型专利用「本实用新型」。"));
            }
        }

        /// <summary>
        /// 弱规则：「本实用」后未接「新型」、「本明」后未接「发明」 —— 排印错误
        /// （如「本实用」被拆写、「本明」缺「发」字）。
        /// </summary>
        private void CheckSelfPrefix(DocumentParser parser, List<Finding> findings)
        {
            foreach (var pp in parser.Paragraphs)
            {
                string t = pp.CleanText;
                CheckPrefix(pp, t, "本实用", "新型", "本实用新型", findings);
                CheckPrefix(pp, t, "本明", "发明", "本发明", findings);
            }
        }

        private void CheckPrefix(ParsedParagraph pp, string t, string prefix, string suffix, string proper, List<Finding> findings)
        {
            // Tests each occurrence of the prefix in turn, resuming the search after the prefix.
            // An occurrence followed by the suffix is skipped. One at the very end of the text,
            // with no room for the suffix, is reported. Example: 「本实用新型」 passes, while 「本实用的装置」
            // gives an error over 本实用.
            for (int pos = t.IndexOf(prefix); pos >= 0; pos = t.IndexOf(prefix, pos + prefix.Length))
            {
                if (pos + prefix.Length + suffix.Length <= t.Length &&
                    t.Substring(pos + prefix.Length, suffix.Length) == suffix)
                    continue;
                findings.Add(Make(pp.Index, pos, prefix.Length, "自称规范", "错误",
                    $"「{prefix}」后未接「{suffix}」，应写为「{proper}」",
                    $"专利自称应书写完整：{proper}。"));
            }
        }

        private void CheckVague(DocumentParser parser, List<Finding> findings)
        {
            foreach (var pp in parser.Paragraphs)
            {
                string t = pp.CleanText;
                // 「约」作为数值修饰词（约 10 次/约10次）
                // 「大约」由下方单独提示，此处不重复
                foreach (Match m in Regex.Matches(t, @"(?<!大)约\s*\d"))
                    findings.Add(Make(pp.Index, m.Index, m.Length, "术语一致性", "提示",
                        "数值限定使用了「约」，可能导致保护范围不确定",
                        "若数值为确定值，建议去掉「约」；确需模糊时请确认说明书有对应支持。"));
                // Every 大约 is reported with a fixed span of 2, whether or not a number follows,
                // and the search resumes after each match. The 约 pattern above needs optional
                // spaces and then a digit, so 约为10 is not reported while 约 10 and 约10 are.
                int vi = t.IndexOf("大约");
                while (vi >= 0)
                {
                    findings.Add(Make(pp.Index, vi, 2, "术语一致性", "提示",
                        "使用了「大约」，可能导致保护范围不确定",
                        "建议明确具体数值或确认说明书支持。"));
                    vi = t.IndexOf("大约", vi + 2);
                }
            }
        }

        private static Finding Make(int para, int start, int len, string cat, string sev, string msg, string sug)
        {
            return new Finding
            {
                ParagraphIndex = para, Start = start, Length = len,
                Category = cat, Severity = sev, Message = msg, Suggestion = sug
            };
        }

    }
}
