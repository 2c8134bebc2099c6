/*
 * Runs rule-based checks on the structure and content of one parsed patent document and returns
 * the results as a list of Finding objects. Check is the only entry point. It first tests whether
 * the standard section headings are present and in order. It then checks the name's length and
 * promotional words, and the abstract's size and ending. Finally it passes the same parser and
 * list to the private checks for figure captions, embodiment size, background defects, name type,
 * body wording, punctuation and number style. A section runs from its heading paragraph up to the
 * next paragraph that DocumentParser.IsMajorSection accepts. The name paragraphs recorded in step
 * 2 are handed to the body-wording check, which skips them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace PatentDocChecker
{
    /// <summary>
    /// 说明书结构 / 内容合规性检查器（基于规则）。
    ///   - 标准章节顺序：技术领域 → 背景技术 → 发明内容 → 附图说明 → 具体实施方式
    ///   - 摘要 ≤300 字、摘要以句号结尾、名称 ≤25 字、名称无宣传词/评价词
    ///   - 名称含“方法/工艺/步骤”时提示类型可能不符
    ///   - 附图说明格式、实施方式是否充分、背景技术是否指出缺陷
    /// </summary>
    public class StructureChecker : IDocumentChecker
    {
        // 标准章节顺序
        private static readonly ValueTuple<string, string>[] OrderedSections = new ValueTuple<string, string>[]
        {
            ("技术领域", "技术领域"),
            ("背景技术", "背景技术"),
            ("发明内容", "发明内容"),
            ("附图说明", "附图说明"),
            ("附图标记说明", "附图标记说明"),
            ("具体实施方式", "具体实施方式")
        };

        // 名称中常见的宣传/评价词
        private static readonly string[] NameBuzzwords = new string[]
        {
            "最佳", "最好", "完美", "极佳", "顶级", "领先", "革命性", "唯一", "第一", "首创", "卓越", "神奇", "超级", "高效益"
        };

        /// <summary>
        /// Runs the checks in a fixed sequence and collects every result in one list, so findings
        /// come out grouped by step. Every finding made here marks a whole paragraph, with Start
        /// and Length both 0. ParagraphIndex 1 is used for findings that concern the document as a
        /// whole.
        /// </summary>
        public List<Finding> Check(DocumentParser parser)
        {
            var findings = new List<Finding>();

            // ========== 1. 标准章节顺序 & 是否缺失 ==========
            int lastIdx = 0;
            bool anySection = false;
            // Walks the expected sections in order. lastIdx holds the Index of the most recent
            // section that was found, so each found heading is compared only with the closest
            // earlier one that exists. Example: 技术领域 at 5, 背景技术 at 3 and 发明内容 at 4 give one order
            // error, for 背景技术 (3 < 5). 发明内容 gets none (4 > 3), because lastIdx moves to 3 even
            // after an error.
            foreach (var pair in OrderedSections)
            {
                string norm = pair.Item1;
                string label = pair.Item2;
                // FindSection takes the first paragraph whose normalized text contains the label
                // anywhere, so a body sentence naming the label before the real heading is taken
                // as the section's position.
                int idx = FindSection(parser, norm);
                if (idx < 0)
                {
                    // 附图标记说明是可选的
                    if (norm != "附图标记说明")
                    {
                        findings.Add(new Finding
                        {
                            ParagraphIndex = 1,
                            Start = 0,
                            Length = 0,
                            Category = "文档结构",
                            Severity = "警告",
                            Message = $"缺少「{label}」章节",
                            Suggestion = "说明书建议包含「技术领域」「背景技术」「发明内容」「附图说明」「具体实施方式」等章节。"
                        });
                    }
                    // A missing section leaves lastIdx unchanged, so a gap does not disturb the
                    // order test for later sections.
                    continue;
                }
                anySection = true;
                // lastIdx > 0 exempts the first section found, which has nothing earlier to be
                // compared with.
                if (lastIdx > 0 && idx < lastIdx)
                {
                    findings.Add(new Finding
                    {
                        ParagraphIndex = idx,
                        Start = 0,
                        Length = 0,
                        Category = "文档结构",
                        Severity = "错误",
                        Message = $"「{label}」章节顺序异常（应排在前一章节之后）",
                        Suggestion = "建议按：技术领域 → 背景技术 → 发明内容 → 附图说明 → 具体实施方式 的顺序编排。"
                    });
                }
                lastIdx = idx;
            }

            // Adds one more warning when none of the six labels was found; the five
            // missing-section warnings for the required labels are still reported too.
            if (!anySection)
            {
                findings.Add(new Finding
                {
                    ParagraphIndex = 1,
                    Start = 0,
                    Length = 0,
                    Category = "文档结构",
                    Severity = "警告",
                    Message = "未识别到任何标准章节标题",
                    Suggestion = "请确认文档使用了「技术领域」「背景技术」「发明内容」「附图说明」「具体实施方式」等标题。"
                });
            }

            // ========== 2. 名称（发明名称/实用新型名称）检查 ==========
            var checkedNames = new HashSet<string>();
            // Holds paragraph Index values that carry the document name. CheckBodyBuzzwords skips
            // these paragraphs, so a promotional word in the name is reported by the name check
            // and not again as body wording.
            var nameParas = new HashSet<int>();
            var claims = parser.ParseClaims();

            // The heading must equal 说明书 or start with 说明书 plus a colon, so a heading such as
            // 说明书摘要 does not match here.
            int specIdx = FindSectionExact(parser, "说明书");
            if (specIdx >= 0)
            {
                string specName = ExtractNameFromSpec(parser, specIdx);
                if (!string.IsNullOrEmpty(specName))
                {
                    AddNameFindings(findings, specName, specIdx, checkedNames);
                    // The loop also records the first of the next five paragraphs whose text
                    // contains the name. i is a list position, so i + 1 is that paragraph's Index.
                    nameParas.Add(specIdx);
                    // The name may stand on a paragraph after the heading.
                    for (int i = specIdx; i < specIdx + 5 && i < parser.Paragraphs.Count; i++)
                        if (parser.Paragraphs[i].CleanText.Contains(specName)) { nameParas.Add(i + 1); break; }
                }
            }

            // The first claim's 一种 name is checked too. AddNameFindings drops it when its
            // normalized key equals the specification name, so an identical name yields one set of
            // findings. The capture stops at the first comma, full stop, semicolon, enumeration
            // comma, colon or whitespace, and takes at most 40 characters.
            if (claims.Count > 0)
            {
                var ms = Regex.Match(claims[0].Text, @"一种([^，。；、：\s]{1,40})");
                if (ms.Success)
                {
                    AddNameFindings(findings, ms.Groups[1].Value, claims[0].StartParaIndex, checkedNames);
                    nameParas.Add(claims[0].StartParaIndex);
                }
            }

            // ========== 3. 摘要：字数 ≤300 + 以句号结尾 ==========
            int absIdx = FindSection(parser, "说明书摘要");
            // 说明书摘要 is tried first. The plain 摘要 search is the fallback and matches the first
            // paragraph containing that word.
            if (absIdx < 0) absIdx = FindSection(parser, "摘要");
            if (absIdx >= 0)
            {
                // start is the heading's list position. The loop gathers it and the following
                // paragraphs until the next major heading. The label and colon are stripped from
                // the first paragraph, so abstract text that shares a line with its heading still
                // counts.
                int start = absIdx - 1;
                var sb = new StringBuilder();
                for (int i = start; i < parser.Paragraphs.Count; i++)
                {
                    string norm = parser.Paragraphs[i].NormText;
                    if (i > start && DocumentParser.IsMajorSection(norm)) break; // 摘要后是下一个主章节
                    string ct = parser.Paragraphs[i].CleanText;
                    if (i == start)
                        ct = Regex.Replace(ct, @"^\s*(说明书摘要|摘要)\s*[:：]?\s*", "");
                    sb.Append(ct);
                }
                // CountChars counts every non-whitespace character, punctuation included. Example:
                // 280 Chinese characters plus 25 punctuation marks give 305, which triggers the
                // error.
                int chars = CountChars(sb.ToString());
                if (chars > 300)
                {
                    findings.Add(new Finding
                    {
                        ParagraphIndex = absIdx,
                        Start = 0,
                        Length = 0,
                        Category = "摘要",
                        Severity = "错误",
                        Message = $"摘要字数过多（约 {chars} 字，含标点应 ≤300 字）",
                        Suggestion = "摘要应简要说明技术方案要点，全文一般不超过 300 字。"
                    });
                }

                // 摘要末尾应以句号结束
                string absText = sb.ToString().Trim();
                // Only the last character after trimming is tested. A full-width 。, a full-width ．
                // or an ASCII period passes. An empty abstract is not tested.
                if (absText.Length > 0)
                {
                    char last = absText[absText.Length - 1];
                    if (last != '。' && last != '．' && last != '.')
                    {
                        findings.Add(new Finding
                        {
                            ParagraphIndex = absIdx,
                            Start = 0,
                            Length = 0,
                            Category = "摘要",
                            Severity = "警告",
                            Message = "摘要结尾未以句号「。」结束",
                            Suggestion = "摘要正文应以句号「。」结束，请在其末尾补上句号。"
                        });
                    }
                }
            }

            // ========== 4. 附图说明格式 ==========
            CheckFigures(parser, findings);

            // ========== 5. 具体实施方式内容偏少 ==========
            CheckEmbodiment(parser, findings);

            // ========== 6. 背景技术应指出现有技术的缺陷/不足 ==========
            CheckBackground(parser, findings);

            // ========== 7. 名称含"方法/工艺/步骤"等，与专利类型可能不符（实用新型不保护方法）==========
            CheckNameType(parser, findings);

            // ========== 9. 说明书宣传/评价性语言 ==========
            CheckBodyBuzzwords(parser, findings, nameParas);

            // ========== 10. 中英文标点混用 ==========
            CheckMixedPunct(parser, findings);

            // ========== 11. 数字用法混用（中文数字 / 阿拉伯数字）==========
            CheckNumberUsage(parser, findings);

            return findings;
        }

        // ===== 辅助：获取章节文本 =====

        private static string GetSectionText(DocumentParser parser, string norm, out int startIdx)
        {
            // Returns the text of the first section whose heading contains norm, from the heading
            // paragraph through the paragraph before the next major section, joined without
            // separators. Returns null when no heading matches. startIdx is the heading's Index;
            // the code reads the paragraph with Index n at list position n - 1, so the loop starts
            // at startIdx - 1.
            startIdx = FindSection(parser, norm);
            if (startIdx < 0) return null;
            int end = FindSectionEnd(parser, startIdx);
            var sb = new StringBuilder();
            for (int i = startIdx - 1; i < end; i++)
                sb.Append(parser.Paragraphs[i].CleanText);
            return sb.ToString();
        }

        /// <summary>
        /// Takes the heading's Index, which is also the list position of the paragraph right after
        /// the heading. Returns the list position of the next major heading, or Paragraphs.Count
        /// when the section runs to the end. Example: a heading with Index 10 starts the scan at
        /// position 10, the paragraph with Index 11.
        /// </summary>
        private static int FindSectionEnd(DocumentParser parser, int startIdx)
        {
            for (int i = startIdx; i < parser.Paragraphs.Count; i++)
            {
                if (DocumentParser.IsMajorSection(parser.Paragraphs[i].NormText))
                    return i;
            }
            return parser.Paragraphs.Count;
        }

        // ========== 4. 附图说明格式 ==========
        private void CheckFigures(DocumentParser parser, List<Finding> findings)
        {
            int startIdx;
            string text = GetSectionText(parser, "附图说明", out startIdx);
            // 附图标记说明 is used only when no 附图说明 heading was found.
            if (text == null) text = GetSectionText(parser, "附图标记说明", out startIdx);
            if (text == null) return;
            if (!Regex.IsMatch(text, @"图\s*\d")) return; // 文档无附图说明风格的文字，不检查

            // The per-paragraph scan starts after the heading, so the heading line itself is never
            // reported.
            int end = FindSectionEnd(parser, startIdx);
            for (int i = startIdx; i < end; i++)
            {
                string t = parser.Paragraphs[i].CleanText.Trim();
                if (string.IsNullOrEmpty(t)) continue;
                if (DocumentParser.IsMajorSection(parser.Paragraphs[i].NormText)) continue;
                // 含"图N" 但不是 "图N是/图N为"
                if (Regex.IsMatch(t, @"图\s*\d+") && !Regex.IsMatch(t, @"图\s*\d+\s*[是为]"))
                {
                    // Example: 「图1为装置的结构示意图」 passes, while 「如图2所示」 and 「图3：俯视图」 are reported. A
                    // paragraph passes as soon as any 图N in it is followed by 是 or 为.
                    findings.Add(new Finding
                    {
                        ParagraphIndex = parser.Paragraphs[i].Index,
                        Start = 0,
                        Length = 0,
                        Category = "附图说明",
                        Severity = "警告",
                        Message = $"附图说明格式不规范：「{Truncate(t, 30)}」",
                        Suggestion = "建议写成「图1是……的结构示意图」或「图1为……」。"
                    });
                }
            }
        }

        // ========== 5. 具体实施方式内容是否偏少 ==========
        private void CheckEmbodiment(DocumentParser parser, List<Finding> findings)
        {
            int startIdx;
            string text = GetSectionText(parser, "具体实施方式", out startIdx);
            if (text == null) return;
            // CountMeaningful drops whitespace and the listed punctuation, and the heading
            // paragraph is part of the text. A heading of 具体实施方式 alone counts 6, so 50 counted
            // characters of body text give 56 and trigger the hint.
            int meaningful = CountMeaningful(text);
            if (meaningful < 60)
            {
                findings.Add(new Finding
                {
                    ParagraphIndex = startIdx,
                    Start = 0,
                    Length = 0,
                    Category = "具体实施方式",
                    Severity = "提示",
                    Message = $"「具体实施方式」内容偏少（约 {meaningful} 字），可能缺少具体实施例",
                    Suggestion = "建议结合附图，给出至少一个具体的实施方式/实施例，描述技术方案如何实施。"
                });
            }
        }

        // ========== 6. 背景技术应指出现有技术的缺陷/不足 ==========
        private void CheckBackground(DocumentParser parser, List<Finding> findings)
        {
            int startIdx;
            string text = GetSectionText(parser, "背景技术", out startIdx);
            if (text == null) return;
            // One keyword anywhere in the section, heading included, suppresses the hint. With
            // none, a single hint goes on the heading paragraph.
            if (!Regex.IsMatch(text, "缺陷|不足|问题|缺点|弊端|不完善|局限"))
            {
                findings.Add(new Finding
                {
                    ParagraphIndex = startIdx,
                    Start = 0,
                    Length = 0,
                    Category = "背景技术",
                    Severity = "提示",
                    Message = "背景技术未明确指出现有技术的缺陷或不足",
                    Suggestion = "背景技术应说明现有技术存在的缺陷或不足，以引出改进动机。"
                });
            }
        }


        // ========== 7. 名称含“方法/工艺/步骤”等，与专利类型可能不符 ==========
        private void CheckNameType(DocumentParser parser, List<Finding> findings)
        {
            string name = null;
            int paraIdx = -1;

            // The name is found as in Check, but here the first claim is used only when the
            // specification yields no name, so a single name is tested.
            int specIdx = FindSectionExact(parser, "说明书");
            if (specIdx >= 0)
            {
                name = ExtractNameFromSpec(parser, specIdx);
                paraIdx = specIdx;
            }
            if (string.IsNullOrEmpty(name))
            {
                var claims = parser.ParseClaims();
                if (claims.Count > 0)
                {
                    var ms = Regex.Match(claims[0].Text, @"一种([^，。；、：\s]{1,40})");
                    if (ms.Success)
                    {
                        name = ms.Groups[1].Value;
                        paraIdx = claims[0].StartParaIndex;
                    }
                }
            }
            if (string.IsNullOrEmpty(name)) return;

            // Applies only when the parser classified the document as 实用新型; in any other document
            // a name containing 方法 gets no finding.
            if (parser.DocType == "实用新型" && Regex.IsMatch(name, "(方法|工艺|步骤)"))
            {
                findings.Add(new Finding
                {
                    ParagraphIndex = paraIdx,
                    Start = 0,
                    Length = 0,
                    Category = "名称",
                    Severity = "错误",
                    Message = $"实用新型名称含「方法/工艺/步骤」类用语（「{name}」），类型可能不符",
                    Suggestion = "实用新型仅保护产品的形状、构造；若名称含方法/工艺，请确认类型应为「发明」，或改写名称去掉方法限定。"
                });
            }
        }

        // ========== 9. 说明书宣传/评价性语言 ==========
        private void CheckBodyBuzzwords(DocumentParser parser, List<Finding> findings, HashSet<int> nameParas)
        {
            // Unlike NameBuzzwords, this list has no 第一, so ordinals in the body such as 第一连接件 are
            // not reported. It adds 填补空白 and 名列前茅.
            string[] bodyBuzzwords = new string[] { "最佳", "最好", "完美", "极佳", "顶级", "领先", "革命性", "唯一", "首创", "卓越", "神奇", "超级", "高效益", "填补空白", "名列前茅" };
            foreach (var pp in parser.Paragraphs)
            {
                // nameParas holds Index values, so comparing pp.Index skips the heading and name
                // paragraphs recorded in Check, along with every major heading.
                if (nameParas.Contains(pp.Index)) continue;
                if (DocumentParser.IsMajorSection(pp.NormText)) continue;
                string t = pp.CleanText;
                foreach (var w in bodyBuzzwords)
                {
                    if (t.Contains(w))
                    {
                        findings.Add(new Finding
                        {
                            ParagraphIndex = pp.Index,
                            Start = 0,
                            Length = 0,
                            Category = "说明书",
                            Severity = "提示",
                            Message = $"说明书含宣传/评价性用语「{w}」",
                            Suggestion = "说明书应避免商业性宣传或评价性用语，客观描述技术方案即可。"
                        });
                        // Stops at the first listed word found. Each paragraph gets at most one
                        // hint, naming the earliest word in array order rather than in the text.
                        break;
                    }
                }
            }
        }

        // ========== 10. 中英文标点混用 ==========
        private void CheckMixedPunct(DocumentParser parser, List<Finding> findings)
        {
            foreach (var pp in parser.Paragraphs)
            {
                string t = pp.CleanText;
                // Paragraphs without any CJK unified ideograph, such as English-only lines, are
                // skipped.
                bool zh = Regex.IsMatch(t, @"[\u4e00-\u9fff]");
                if (!zh) continue;
                // A half-width , . ; : ( or ) counts only when it directly touches a CJK character
                // on either side. 「装置,包括」 is reported, but 「温度为20℃.」 and 「步骤S1(a)」 are not,
                // because the neighbours are ℃, letters or digits. Each paragraph gets at most one
                // hint.
                bool hasHalf = Regex.IsMatch(t, @"[\u4e00-\u9fff][,.;:()]|[,.;:()][\u4e00-\u9fff]");
                if (hasHalf)
                {
                    findings.Add(new Finding
                    {
                        ParagraphIndex = pp.Index,
                        Start = 0,
                        Length = 0,
                        Category = "标点",
                        Severity = "提示",
                        Message = "该段存在全角/半角标点混用（中文语境中出现半角 ,.;:() 等）",
                        Suggestion = "中文文档建议使用全角标点（，。；：（）），保持标点格式统一。"
                    });
                }
            }
        }

        // ========== 11. 数字用法混用（中文数字 vs 阿拉伯数字）==========
        private void CheckNumberUsage(DocumentParser parser, List<Finding> findings)
        {
            // 一 is not in the class, so 一种 and 一个 never count as Chinese numerals, while 两个 and 三种
            // do.
            var cnQuantPattern = @"[两三四五六七八九十百千]+\s*[个种组层件项类台套]";
            // In .NET, \d also matches full-width and other Unicode decimal digits.
            var arabicPattern = @"\d+\s*[个种组层件项类台套]";
            bool hasCn = false, hasArabic = false;
            foreach (var pp in parser.Paragraphs)
            {
                string t = pp.CleanText;
                if (Regex.IsMatch(t, cnQuantPattern)) hasCn = true;
                if (Regex.IsMatch(t, arabicPattern)) hasArabic = true;
            }
            // The test is document-wide. One 两个 anywhere plus one 2个 anywhere give a single hint
            // on paragraph 1, without saying where either appears.
            if (hasCn && hasArabic)
            {
                findings.Add(new Finding
                {
                    ParagraphIndex = 1,
                    Start = 0,
                    Length = 0,
                    Category = "数字用法",
                    Severity = "提示",
                    Message = "全文数字用法不统一（中文数字量词如「两个」与阿拉伯数字如「2个」混用）",
                    Suggestion = "建议统一数字写法：数量优先使用阿拉伯数字（如「2个」「3种」），或全篇统一用中文数字。"
                });
            }
        }

        // ===== 辅助 =====

        private static int FindSection(DocumentParser parser, string norm)
        {
            // Substring match on normalized text; returns the first matching paragraph's Index, or
            // -1.
            foreach (var pp in parser.Paragraphs)
                if (pp.NormText.Contains(norm)) return pp.Index;
            return -1;
        }

        private static int FindSectionExact(DocumentParser parser, string norm)
        {
            foreach (var pp in parser.Paragraphs)
            {
                string n = pp.NormText;
                // Exact equality, or the label directly followed by a full-width or ASCII colon; a
                // label followed by anything else does not match.
                if (n == norm) return pp.Index;
                if (n.StartsWith(norm + "：") || n.StartsWith(norm + ":")) return pp.Index;
            }
            return -1;
        }

        private static int CountMeaningful(string s)
        {
            int c = 0;
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                if (char.IsWhiteSpace(ch)) continue;
                // Skips each punctuation mark in this set, so only letters, digits and Chinese
                // characters are counted. Example: 「由A、B组成。」 counts 5.
                if ("，。；、：（）()\"\"“”‘’—…·.,;:()[]【】<>《》/\\".IndexOf(ch) >= 0) continue;
                c++;
            }
            return c;
        }

        private static int CountChars(string s)
        {
            int n = 0;
            // Unlike CountMeaningful, punctuation counts here; only whitespace is skipped.
            foreach (var ch in s) if (!char.IsWhiteSpace(ch)) n++;
            return n;
        }

        /// <summary>从说明书文本中提取名称（「一种…」或「发明名称：…」），忽略章节标题行。</summary>
        private static string ExtractNameFromSpec(DocumentParser parser, int specIdx)
        {
            var sb = new StringBuilder();
            // The heading paragraph loses its 说明书 label (spaces between its characters allowed)
            // and an optional colon, so a name on the same line as the heading is still found.
            int start = specIdx - 1;
            // 只收集说明书起始处数段，避免把技术领域段当成名称
            for (int i = start; i < parser.Paragraphs.Count && i < start + 6; i++)
            {
                string norm = parser.Paragraphs[i].NormText;
                if (i > start && DocumentParser.IsMajorSection(norm)) break;
                string ct = parser.Paragraphs[i].CleanText;
                if (i == start)
                    ct = Regex.Replace(ct, @"^\s*说\s*明\s*书\s*[:：]?\s*", "");
                sb.Append(ct);
            }
            // Paragraphs are joined without separators, so the capture ends at the first
            // punctuation mark or whitespace, in whichever paragraph that lies.
            string raw = sb.ToString();

            // 优先取「一种…」
            var m1 = Regex.Match(raw, @"一种([^，。；、：\s]{1,60})");
            // Group 1 leaves out 一种 itself: 「一种电池散热装置，」 returns 电池散热装置.
            if (m1.Success) return m1.Groups[1].Value;

            // 回退：「发明名称：…」
            var m2 = Regex.Match(raw, @"发明名称\s*[:：]\s*([^，。；、：\s]{1,60})");
            // Reached only when no 一种 appears; the value after 发明名称 and a colon is captured the
            // same way.
            if (m2.Success) return m2.Groups[1].Value;

            return null;
        }

        private static void AddNameFindings(List<Finding> findings, string name, int paraIdx, HashSet<string> checkedNames)
        {
            // Names are deduplicated after whitespace and the listed punctuation are removed, so
            // 「散热 装置」 and 「散热装置」 are checked once. The paragraph of the first call is the one
            // reported.
            string key = NormalizeNameKey(name);
            if (checkedNames.Contains(key)) return;
            checkedNames.Add(key);

            // Length uses CountMeaningful, so punctuation inside a name does not count toward the
            // 25 limit. The message shows the first 18 characters followed by an ellipsis.
            int len = CountMeaningful(name);
            if (len > 25)
            {
                findings.Add(new Finding
                {
                    ParagraphIndex = paraIdx,
                    Start = 0,
                    Length = 0,
                    Category = "名称",
                    Severity = "错误",
                    Message = $"名称过长（约 {len} 字，建议 ≤25 字），名称：{Truncate(name, 18)}…",
                    Suggestion = "名称应简明、准确，一般不超过 25 字，避免使用宣传性、评价性词汇。"
                });
            }

            foreach (var w in NameBuzzwords)
            {
                if (name.Contains(w))
                {
                    findings.Add(new Finding
                    {
                        ParagraphIndex = paraIdx,
                        Start = 0,
                        Length = 0,
                        Category = "名称",
                        Severity = "错误",
                        Message = $"名称含宣传性/评价性用语「{w}」",
                        Suggestion = "名称不应含有商业宣传或评价性用语。"
                    });
                    // Only the first listed word found is reported for a name.
                    break;
                }
            }
        }

        private static string NormalizeNameKey(string s)
        {
            // In this verbatim string, "" stands for an ASCII double quote, which is removed along
            // with the full-width quotes.
            return Regex.Replace(s, @"\s|[，。；、：""“”‘’]", "");
        }

        private static string Truncate(string s, int n)
        {
            // Cuts by UTF-16 code-unit count; shorter strings are returned unchanged.
            return s.Length > n ? s.Substring(0, n) : s;
        }
    }
}
