/*
 * Handles the clicks on the add-in's ribbon buttons against Word's active document. The check
 * button parses the document once and runs every checker on that same parser. It filters the
 * combined findings through the rule engine's exclusions and turns each remaining one into a Word
 * comment. The settings buttons open modal forms on configuration files at their default paths.
 * The AI skill button runs the chosen skill on the current selection and writes the result only
 * after the preview is accepted.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using Word = Microsoft.Office.Interop.Word;

namespace PatentDocChecker
{
    public partial class PatentRibbon
    {
        /// <summary>
        /// Read on each use, so every click acts on whichever document is active at that moment.
        /// </summary>
        private static Word.Document ActiveDocument => Globals.ThisAddIn.Application.ActiveDocument;

        /// <summary>运行全部检查器，过滤例外词后把每处问题以批注标在其文字上。</summary>
        private void btnCheck_Click(object sender, RibbonControlEventArgs e)
        {
            Word.Document doc = ActiveDocument;
            var parser = new DocumentParser(doc);
            var checkers = new IDocumentChecker[]
            {
                new ClaimChecker(), new StructureChecker(), new TerminologyChecker(), new TypoChecker(),
                new FigureRefChecker(), new PartNumberChecker(), new PolicyFileChecker(),
                new SensitiveWordChecker(), new RuleEngine(), new AiChecker()
            };
            var findings = new List<Finding>();
            // All checkers share one parser, so every finding's paragraph index points into the
            // same Paragraphs list used below.
            foreach (var checker in checkers) findings.AddRange(checker.Check(parser));
            findings = RuleEngine.ApplyExclusions(parser, findings);
            foreach (var f in findings)
            {
                // 偏移落在该段 CleanText 上，批注不越过段落标记；长度为 0 时标在一点
                Word.Range para = parser.Paragraphs[f.ParagraphIndex - 1].Paragraph.Range;
                // Example: a paragraph whose range is 100–120 gives last 119. A finding with Start
                // 15 and Length 10 then covers 115–119 instead of 115–125. A negative Start or
                // Length counts as 0.
                int last = para.End - 1;
                int start = Math.Min(para.Start + Math.Max(0, f.Start), last);
                int end = Math.Min(start + Math.Max(0, f.Length), last);
                doc.Comments.Add(doc.Range(start, end), "【" + f.Severity + "·" + f.Category + "】" + f.Message + "\n建议：" + f.Suggestion);
            }
            MessageBox.Show("检查完成，共发现 " + findings.Count + " 处问题，已在文档中以批注标出。", "专利工具");
        }

        private void btnRules_Click(object sender, RibbonControlEventArgs e)
        {
            using (var form = new RulesConfigForm(RuleEngine.DefaultConfigPath())) form.ShowDialog();
        }

        private void btnSensitiveWords_Click(object sender, RibbonControlEventArgs e)
        {
            using (var form = new SensitiveWordsForm(SensitiveWordsConfig.DefaultConfigPath())) form.ShowDialog();
        }

        private void btnSensitiveView_Click(object sender, RibbonControlEventArgs e)
        {
            using (var form = new SensitiveWordsViewForm(SensitiveWordsConfig.DefaultConfigPath())) form.ShowDialog();
        }

        private void btnAiConfig_Click(object sender, RibbonControlEventArgs e)
        {
            using (var form = new AiConfigForm(AiConfig.DefaultConfigPath())) form.ShowDialog();
        }

        /// <summary>对选中文本运行所选 AI 技能，预览确认后写入文档。</summary>
        private void btnAiSkill_Click(object sender, RibbonControlEventArgs e)
        {
            Word.Range selection = Globals.ThisAddIn.Application.Selection.Range;
            // A collapsed or whitespace-only selection stops here, before any form opens or any AI
            // call is made.
            if (selection == null || selection.Start == selection.End || string.IsNullOrWhiteSpace(selection.Text))
            {
                MessageBox.Show("请先在文档中选中要处理的文本。", "专利工具");
                return;
            }
            string skill;
            // The picker lists the skills from the saved AI configuration; cancelling it, or the
            // later preview, leaves the document untouched.
            using (var picker = new AiSkillPickerForm(AiConfig.Load(AiConfig.DefaultConfigPath()).skills))
            {
                if (picker.ShowDialog() != DialogResult.OK) return;
                skill = picker.SelectedName;
            }
            string result = new AiWriter().Assist(skill, selection.Text);
            // A null result and an empty string are both treated as no result.
            if (string.IsNullOrEmpty(result))
            {
                MessageBox.Show("AI 未返回结果。请确认已在「AI 配置」填写 endpoint/model、将 enabled 设为 true，并保存 AiConfig.json。", "专利工具");
                return;
            }
            using (var preview = new AiPreviewForm("AI 技能 · " + skill, result))
            {
                if (preview.ShowDialog() != DialogResult.OK) return;
            }
            // For this skill the result is split into two parts, which go to AiWriteHelper with
            // the section names 发明内容 and 具体实施方式. Every other skill's output is inserted right
            // after the selection, trimmed and wrapped in line breaks.
            if (skill == "说明书补写")
            {
                AiWriteHelper.ParseSpecResult(result, out string invention, out string embodiment);
                AiWriteHelper.InsertOrCreateSection(ActiveDocument, "发明内容", invention);
                AiWriteHelper.InsertOrCreateSection(ActiveDocument, "具体实施方式", embodiment);
            }
            else
            {
                selection.InsertAfter("\n" + result.Trim() + "\n");
            }
        }

        private void btnOfficeAction_Click(object sender, RibbonControlEventArgs e)
        {
            using (var form = new OfficeActionForm()) form.ShowDialog();
        }

        private void btnPunctuation_Click(object sender, RibbonControlEventArgs e)
        {
            int n = PunctuationConverter.Convert(ActiveDocument);
            MessageBox.Show("已将 " + n + " 处半角标点改为全角（已黄色高亮）。", "专利工具");
        }

        private void btnFigureMark_Click(object sender, RibbonControlEventArgs e)
        {
            FigureMarker.Apply(ActiveDocument);
        }

        private void btnRewriteInvention_Click(object sender, RibbonControlEventArgs e)
        {
            // Both rewrite buttons call ClaimRewriter.CopyTo and differ only in the target section
            // name.
            ClaimRewriter.CopyTo(ActiveDocument, "发明内容");
        }

        private void btnRewriteEmbodiment_Click(object sender, RibbonControlEventArgs e)
        {
            ClaimRewriter.CopyTo(ActiveDocument, "具体实施方式");
        }
    }
}
