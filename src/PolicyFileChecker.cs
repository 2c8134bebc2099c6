/*
 * Scans each parsed paragraph's cleaned text for policy-document titles and returns one finding
 * per hit. Check loads the config from its default path, creating a default file first, and
 * returns an empty list when the config is null, disabled, or has neither suffixes nor exact
 * words. Suffix hits from a single regex run first and claim their spans. Exact-word hits are
 * added only where they do not overlap a span already claimed in the same paragraph, so a phrase
 * is reported once.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PatentDocChecker
{
    /// <summary>
    /// 政策类文件名称检测：文档中不应出现"《XX规划(纲要、方案、计划、意见、办法、制度、措施)》"这类政策/规划名称。
    /// 以"《...后缀...》"匹配，另按精确词匹配。
    /// </summary>
    public class PolicyFileChecker : IDocumentChecker
    {
        public List<Finding> Check(DocumentParser parser)
        {
            var findings = new List<Finding>();

            var path = PolicyFileConfig.DefaultConfigPath();
            PolicyFileConfig.EnsureDefaultConfig(path);
            var cfg = PolicyFileConfig.Load(path);
            if (cfg == null || !cfg.enabled) return findings;
            if ((cfg.exactWords == null || cfg.exactWords.Count == 0) &&
                (cfg.suffixes == null || cfg.suffixes.Count == 0)) return findings;

            // 构造正则：《[^》]*?(后缀1|后缀2|...)[^》]*?》
            string pattern = null;
            if (cfg.suffixes != null && cfg.suffixes.Count > 0)
            {
                var alternation = string.Join("|", cfg.suffixes);
                // For the suffixes 规划 and 方案 this builds 《[^》]*?(规划|方案)[^》]*?》, which matches a
                // whole 《…》 title containing either suffix; the classes exclude 》, so a match
                // cannot run past the first closing bracket.
                pattern = @"《[^》]*?(" + alternation + @")[^》]*?》";
            }

            foreach (var pp in parser.Paragraphs)
            {
                if (string.IsNullOrEmpty(pp.CleanText)) continue;

                // 记录已命中的区间，避免精确词与后缀模式重复提示
                var occupied = new List<(int start, int end)>();

                // 1) 后缀模式匹配
                if (pattern != null)
                {
                    foreach (Match m in Regex.Matches(pp.CleanText, pattern))
                    {
                        int s = m.Index, e = m.Index + m.Length;
                        if (Overlaps(occupied, s, e)) continue;
                        occupied.Add((s, e));
                        findings.Add(MakeFinding(pp, s, m.Length, m.Value, cfg.severity));
                    }
                }

                // 2) 纯精确词匹配
                if (cfg.exactWords != null)
                {
                    foreach (var word in cfg.exactWords)
                    {
                        if (string.IsNullOrWhiteSpace(word)) continue;
                        int from = 0;
                        while (true)
                        {
                            // The search is ordinal, and each later search starts at the end of
                            // the previous hit, so occurrences of one word are found left to right
                            // without overlapping each other.
                            int idx = pp.CleanText.IndexOf(word, from, StringComparison.Ordinal);
                            if (idx < 0) break;
                            int end = idx + word.Length;
                            if (!Overlaps(occupied, idx, end))
                            {
                                occupied.Add((idx, end));
                                findings.Add(MakeFinding(pp, idx, word.Length, word, cfg.severity));
                            }
                            // 继续看后续出现
                            int next = pp.CleanText.IndexOf(word, idx + word.Length, StringComparison.Ordinal);
                            if (next < 0 || next == idx) break;
                            from = next;
                        }
                    }
                }
            }
            return findings;
        }

        private static bool Overlaps(List<(int start, int end)> occ, int s, int e)
        {
            foreach (var o in occ)
            {
                // Spans are half-open [start, end): with a claimed span (3, 10), a hit at (10, 12)
                // gives 10 < 10, which is false, so it is not an overlap, while a hit at (9, 12)
                // is.
                if (s < o.end && e > o.start) return true;
            }
            return false;
        }

        /// <summary>
        /// Start and Length index into this paragraph's CleanText; the category is fixed and the
        /// severity comes from the config.
        /// </summary>
        private Finding MakeFinding(ParsedParagraph pp, int start, int len, string hit, string severity)
        {
            return new Finding
            {
                ParagraphIndex = pp.Index,
                Start = start,
                Length = len,
                Category = "政策类文件",
                Severity = severity,
                Message = $"文档中出现疑似政策类文件名称/引用：「{hit}」。专利文件应保持技术中立，建议避免引用政策类文件（法规如《专利法》《审查指南》允许引用，不属此类）。",
                Suggestion = "请核对并删除该引用，或替换为中性的技术/法律表述。"
            };
        }
    }
}
