/*
 * Checks that figure numbers agree across three places: the figure-description section (or,
 * failing that, the reference-sign section), the embodiment section, and the drawings section with
 * its picture count. Check gathers each section's text with GetSectionText and turns it into a set
 * of figure keys with ExtractFigureKeys. It compares the sets pairwise with Except, adding one
 * Finding per unmatched key. It then checks that the drawing numbers start at 1, leave no gaps and
 * match the pictures counted by CountPictures. Nothing is reported when the description section is
 * missing or names no figure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PatentDocChecker
{
    /// <summary>
    /// 附图图号一致性校验：
    /// - "附图说明"记载的图号
    /// - "具体实施方式"中引用的图号（图1～2、图1、图2 等）
    /// - "说明书附图"实际图片数量
    /// 三者应一致。
    /// </summary>
    public class FigureRefChecker : IDocumentChecker
    {
        public List<Finding> Check(DocumentParser parser)
        {
            var findings = new List<Finding>();

            // 1. 找“附图说明”章节
            int instructionsStart;
            string instructionsText = GetSectionText(parser, "附图说明", out instructionsStart);

            if (instructionsText == null)
            {
                // 退回："附图标记说明"含图号说明
                instructionsText = GetSectionText(parser, "附图标记说明", out instructionsStart);
            }

            if (instructionsText == null) return findings;   // 无 附图说明 则跳过

            var instructionsFigs = ExtractFigureKeys(instructionsText);
            if (instructionsFigs.Count == 0) return findings;

            // 2. 找“具体实施方式”章节
            int embodimentStart;
            string embodimentText = GetSectionText(parser, "具体实施方式", out embodimentStart);
            // embodimentText is null when no paragraph mentions the section; ExtractFigureKeys
            // then returns an empty set and the comparison below is skipped.
            var embodimentFigs = ExtractFigureKeys(embodimentText);

            // 3. 找“说明书附图”章节及图片数量
            int drawingsStart;
            string drawingsText = GetSectionText(parser, "说明书附图", out drawingsStart);

            var drawingsFigs = new HashSet<string>();
            int pictureCount = 0;
            // drawingsStart stays -1 when no paragraph mentions 说明书附图, which leaves drawingsFigs
            // empty and pictureCount at 0, so every drawings check below is skipped.
            if (drawingsStart >= 0)
            {
                drawingsFigs = ExtractFigureKeys(drawingsText);
                pictureCount = CountPictures(parser, drawingsStart);

                // 若文字中无图号，按图片数量生成期望图号（1, 2, …）
                if (drawingsFigs.Count == 0)
                {
                    // Example: no 图n text and 3 pictures gives keys 1, 2 and 3, so the count
                    // comparison in step c agrees by construction.
                    for (int i = 1; i <= pictureCount; i++)
                        drawingsFigs.Add(i.ToString());
                }
            }

            // 4. 交叉比对
            // 4.1 附图说明 vs 具体实施方式
            if (embodimentText != null)
            {
                // Except compares keys as strings, so 「1a」 in one set and 「1」 in the other count
                // as different figures.
                var inInstructionsNotInEmb = instructionsFigs.Except(embodimentFigs);
                foreach (var fig in inInstructionsNotInEmb)
                {
                    // Set comparison keeps no position for a figure mention, so these findings
                    // carry the section's paragraph index with an empty span.
                    findings.Add(new Finding
                    {
                        ParagraphIndex = embodimentStart,
                        Start = 0, Length = 0,
                        Category = "图号一致性",
                        Severity = "警告",
                        Message = $"附图说明记载的图{fig}在「具体实施方式」中未被引用",
                        Suggestion = $"请在「具体实施方式」中增加对图{fig}的引用（如「如图{fig}所示」）。"
                    });
                }

                // A figure cited in the embodiment but absent from the description is an error,
                // while the opposite direction above is only a warning.
                var inEmbNotInInstructions = embodimentFigs.Except(instructionsFigs);
                foreach (var fig in inEmbNotInInstructions)
                {
                    findings.Add(new Finding
                    {
                        ParagraphIndex = embodimentStart,
                        Start = 0, Length = 0,
                        Category = "图号一致性",
                        Severity = "错误",
                        Message = $"「具体实施方式」引用了附图说明中未记载的图{fig}",
                        Suggestion = $"请确认图{fig}是否应在「附图说明」中补记，或「具体实施方式」中的图号是否写错。"
                    });
                }
            }

            // 4.2 附图说明 vs 说明书附图
            if (drawingsStart >= 0 && drawingsFigs.Count > 0)
            {
                var inInstructionsNotInDrawings = instructionsFigs.Except(drawingsFigs);
                foreach (var fig in inInstructionsNotInDrawings)
                {
                    findings.Add(new Finding
                    {
                        ParagraphIndex = drawingsStart,
                        Start = 0, Length = 0,
                        Category = "图号一致性",
                        Severity = "警告",
                        Message = $"附图说明记载的图{fig}在「说明书附图」中未找到",
                        Suggestion = $"请确认「说明书附图」是否缺少图{fig}，或「附图说明」是否多写了图号。"
                    });
                }

                var inDrawingsNotInInstructions = drawingsFigs.Except(instructionsFigs);
                foreach (var fig in inDrawingsNotInInstructions)
                {
                    findings.Add(new Finding
                    {
                        ParagraphIndex = instructionsStart,
                        Start = 0, Length = 0,
                        Category = "图号一致性",
                        Severity = "警告",
                        Message = $"「说明书附图」中的图{fig}在附图说明中未记载",
                        Suggestion = $"请在「附图说明」中补充对图{fig}的记载（如「图{fig}是……」）。"
                    });
                }
            }

            // 4.3 说明书附图的图号顺序与连续性检查
            if (drawingsStart >= 0 && drawingsFigs.Count > 0)
            {
                // Letter suffixes are ignored for numbering, so keys 「1a」 and 「1b」 both count as
                // figure 1.
                var nums = new HashSet<int>();
                foreach (var k in drawingsFigs)
                {
                    var m = Regex.Match(k, @"^(\d+)");
                    if (m.Success)
                        nums.Add(int.Parse(m.Groups[1].Value));
                }

                if (nums.Count > 0)
                {
                    // maxFig bounds the gap scan. Example: numbers {2, 4} give the not-from-1
                    // warning plus gap warnings for 图1 and 图3, so a missing first figure is
                    // reported twice.
                    int maxFig = nums.Max();

                    // a) 是否从图1开始
                    if (!nums.Contains(1))
                    {
                        findings.Add(new Finding
                        {
                            ParagraphIndex = drawingsStart,
                            Start = 0, Length = 0,
                            Category = "图号一致性",
                            Severity = "警告",
                            Message = "「说明书附图」的图号未从图1开始，图号顺序可能不正确",
                            Suggestion = "请确认「说明书附图」的图号应按图1、图2…依次编号。"
                        });
                    }

                    // b) 图号是否连续（1～maxFig）
                    for (int i = 1; i <= maxFig; i++)
                    {
                        if (!nums.Contains(i))
                        {
                            findings.Add(new Finding
                            {
                                ParagraphIndex = drawingsStart,
                                Start = 0, Length = 0,
                                Category = "图号一致性",
                                Severity = "警告",
                                Message = $"「说明书附图」的图号不连续，缺少图{i}",
                                Suggestion = $"请检查「说明书附图」是否遗漏图{i}，图号应连续编号。"
                            });
                        }
                    }
                }

                // c) 图号（不含字母后缀时）总数应等于图片总数
                // Keys with letter suffixes (e.g. "1a","1b") mean one figure may span several
                // pictures, so the count comparison is skipped.
                bool hasAlpha = drawingsFigs.Any(k => Regex.IsMatch(k, @"[a-zA-Z]$"));
                // The check runs only when at least one picture was found. Example: keys 1, 2 and
                // 3 against two pictures warn that 3 text numbers face 2 pictures.
                if (pictureCount > 0 && !hasAlpha && drawingsFigs.Count != pictureCount)
                {
                    findings.Add(new Finding
                    {
                        ParagraphIndex = drawingsStart,
                        Start = 0, Length = 0,
                        Category = "图号一致性",
                        Severity = "警告",
                        Message = $"「说明书附图」的文字图号数量（{drawingsFigs.Count}）与图片数量（{pictureCount}）不一致",
                        Suggestion = "请核对「说明书附图」：每个图应有且仅有一个图号（如「图1」），且图号数量应与实际图片数量相同。"
                    });
                }
            }

            return findings;
        }

        /// <summary>
        /// 提取文本中出现的所有附图号。
        /// 支持"图1～10"、"图2-3"、"图1"、"图2"、"附图1"、"图1a"等；
        /// 返回图号键（如"1"、"2"、"1b"）的集合。
        /// </summary>
        private static HashSet<string> ExtractFigureKeys(string text)
        {
            var set = new HashSet<string>();
            if (string.IsNullOrEmpty(text)) return set;

            // 范围："图1～10"、"图2-3"
            var rangeRegex = new Regex(@"图\s*(\d+)\s*(?:到|至|[-—–~～－‐])\s*图?\s*(\d+)");
            // A range adds every number between its ends in either order, so 「图3～1」 adds 1, 2 and
            // 3.
            foreach (Match m in rangeRegex.Matches(text))
            {
                if (int.TryParse(m.Groups[1].Value, out int a) && int.TryParse(m.Groups[2].Value, out int b))
                {
                    if (a > b) { int t = a; a = b; b = t; }
                    for (int i = a; i <= b; i++) set.Add(i.ToString());
                }
            }

            // 单个："图1"、"图2"、"附图1"、"附图1a"
            var singleRegex = new Regex(@"(?:图|附图)\s*(\d+[a-zA-Z]?)");
            // The single pattern also hits the ends of a range, so 「图1-图3」 adds 1 and 3 again and
            // the set absorbs the duplicates. One letter directly after the digits stays in the
            // key, as in 「1a」.
            foreach (Match m in singleRegex.Matches(text))
            {
                set.Add(m.Groups[1].Value);
            }

            return set;
        }

        /// <summary>取自给定标题起，到下一个大类标题（或文档结尾）为止的文本</summary>
        private static string GetSectionText(DocumentParser parser, string norm, out int startIdx)
        {
            startIdx = -1;
            foreach (var p in parser.Paragraphs)
            {
                // The section starts at the first paragraph whose normalised text contains norm
                // anywhere, not only at an exact heading match.
                if (p.NormText.Contains(norm))
                {
                    startIdx = p.Index;
                    break;
                }
            }
            if (startIdx < 0) return null;

            int end = FindSectionEnd(parser, startIdx);
            var sb = new StringBuilder();
            // Text is read from list position startIdx - 1, the position CountPictures uses as the
            // heading, up to but not including FindSectionEnd's result. Paragraphs are joined with
            // no separator.
            for (int i = startIdx - 1; i < end; i++)
            {
                var p = parser.Paragraphs[i];
                sb.Append(p.CleanText);
            }
            return sb.ToString();
        }

        /// <summary>找到 startIdx 之后的下一个大类标题的索引。无则返回段落总数。</summary>
        private static int FindSectionEnd(DocumentParser parser, int startIdx)
        {
            // The scan starts at list position startIdx itself and returns the first major heading
            // met, or the paragraph count when none follows.
            for (int i = startIdx; i < parser.Paragraphs.Count; i++)
            {
                if (DocumentParser.IsMajorSection(parser.Paragraphs[i].NormText))
                    return i;
            }
            return parser.Paragraphs.Count;
        }

        /// <summary>统计自 "说明书附图" 标题起到下一个章节的图片数。
        /// 同时统计 InlineShapes 和 shape.Anchor 落在范围内的浮动 Shape。</summary>
        private static int CountPictures(DocumentParser parser, int startIdx)
        {
            int end = FindSectionEnd(parser, startIdx);
            // last is the final list position inside the section; when it falls before the heading
            // position no range can be formed, so the count is 0.
            int last = Math.Min(end, parser.Paragraphs.Count) - 1;
            if (last < startIdx - 1) return 0;

            var startRange = parser.Paragraphs[startIdx - 1].Paragraph.Range;
            var endRange = parser.Paragraphs[last].Paragraph.Range;
            var doc = startRange.Document;
            int docStart = startRange.Start;
            int docEnd = endRange.End;

            var drawingsRange = doc.Range(docStart, docEnd);

            int count = 0;
            // 内联图片
            foreach (Microsoft.Office.Interop.Word.InlineShape ish in drawingsRange.InlineShapes)
            {
                // Among inline shapes, only embedded and linked pictures are counted; other inline
                // shape types are ignored.
                if (ish.Type == Microsoft.Office.Interop.Word.WdInlineShapeType.wdInlineShapePicture ||
                    ish.Type == Microsoft.Office.Interop.Word.WdInlineShapeType.wdInlineShapeLinkedPicture)
                    count++;
            }
            // 浮动 Shape（含图片、画布、文本框等，锚点落在范围内视为附图）
            foreach (Microsoft.Office.Interop.Word.Shape s in doc.Shapes)
            {
                // Every floating shape in the document is tested, and any type counts, whether
                // picture, canvas or text box, as long as its anchor lies wholly inside the
                // section range.
                if (s.Anchor.Start >= drawingsRange.Start && s.Anchor.End <= drawingsRange.End)
                    count++;
            }
            return count;
        }
    }
}
