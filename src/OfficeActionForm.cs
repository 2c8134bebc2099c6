/*
 * Collects material for answering an examination notice into three text boxes (notice, application
 * documents, prior art), typed in or imported. Import runs ImportMany, ImportFiles and then
 * ClassifyAndFill: DocTextExtractor reads each file, TryAiClassify asks the configured model for a
 * role per file name, and HeuristicRole decides any file the model skipped, or every file when the
 * model is unavailable. Each action button calls RunSkill, which joins the non-empty boxes, asks
 * AiWriter for a draft, previews it and, once confirmed, writes it into a section of the active
 * Word document.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows.Forms;

namespace PatentDocChecker
{
    /// <summary>
    /// 「AI 答复」窗口（适配多文档上传）：
    ///   可一次性导入多份材料（审查意见通知书 / 五书文稿 / 对比文件），AI 优先判断每份文件的类型
    ///   （按结构标签 + 前片段分析；AI 不可用或未给出结果时启发式兜底）。
    ///   按技能组装上下文后调用 AI 生成内容，预览确认后插入当前文档的对应章节。
    /// </summary>
    public class OfficeActionForm : Form
   {
        /// <summary>
        /// Assigned through the out parameter of MakeInputBlock during InitializeComponent; import
        /// appends to these boxes and RunSkill reads them.
        /// </summary>
        private TextBox txtOffice;
        private TextBox txtSpec;
        private TextBox txtPrior;
        private Label lblStatus;

        /// <summary>
        /// Shape of one element of the JSON array the model is asked to return; the member names
        /// match the keys file and role named in the prompt. The serializer does not run the
        /// initializers, so a key missing from the reply stays null, which TryAiClassify and
        /// NormalizeRole allow for.
        /// </summary>
        [DataContract]
        private class ClsItem
        {
            [DataMember] public string file { get; set; } = string.Empty;
            [DataMember] public string role { get; set; } = string.Empty;
        }

        /// <summary>
        /// Name is the file name without its folder and is the key the AI result is matched on, so
        /// two same-named files from different folders get the same AI role.
        /// </summary>
        private class ImportItem
        {
            public string Name;
            public string Text;
        }

        /// <summary>
        /// Returns the group box and hands its text box back through box. The Fill-docked text box
        /// is added before the bottom button strip, so the strip is laid out first and the text box
        /// takes the remaining space. The clear button empties only this box.
        /// </summary>
        private static GroupBox MakeInputBlock(string title, out TextBox box)
        {
            GroupBox gb = new GroupBox { Text = title, Dock = DockStyle.Fill, Padding = new Padding(6, 18, 6, 6) };
            TextBox txt = new TextBox
            {
                Multiline = true,
                ScrollBars = ScrollBars.Vertical,
                Dock = DockStyle.Fill,
                Font = new Font("微软雅黑", 10F),
                AcceptsReturn = true
            };
            box = txt;

            FlowLayoutPanel blockBtn = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.RightToLeft,
                Height = 34,
                Padding = new Padding(0, 2, 0, 2)
            };
            Button clear = new Button { Text = "清空", AutoSize = true, Height = 28 };
            clear.Click += (s, e) => txt.Clear();
            blockBtn.Controls.Add(clear);

            gb.Controls.Add(txt);
            gb.Controls.Add(blockBtn);
            return gb;
        }

        private static Button MakeActionBtn(string text, Action onClick)
        {
            Button b = new Button { Text = text, AutoSize = true, Height = 34 };
            b.Click += (s, e) => onClick();
            return b;
        }

        private void ImportMany()
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Multiselect = true;
                dlg.Filter = "支持的文件|*.pdf;*.doc;*.docx;*.tif;*.tiff;*.txt|PDF|*.pdf|Word|*.doc;*.docx|TIFF 扫描件|*.tif;*.tiff|文本|*.txt|所有文件|*.*";
                dlg.Title = "导入材料（通知书 / 五书文稿 / 对比文件，可多选）";
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                ImportFiles(dlg.FileNames);
            }
        }

        /// <summary>读取并分类，然后按类型填入对应文本框。</summary>
        private void ImportFiles(string[] paths)
        {
            List<ImportItem> items = new List<ImportItem>();
            List<string> errors = new List<string>();
            foreach (string p in paths)
            {
                string err;
                string text = DocTextExtractor.Extract(p, out err);
                // Only null means failure; an empty string counts as read and is imported.
                if (text == null)
                {
                    errors.Add(Path.GetFileName(p) + "：" + (err ?? "读取失败"));
                    continue;
                }
                items.Add(new ImportItem { Name = Path.GetFileName(p), Text = text });
            }

            // When no file could be read, the boxes and status line stay unchanged and all errors
            // are shown together.
            if (items.Count == 0)
            {
                MessageBox.Show("未能读取任何文件。\n" + string.Join("\n", errors), "专利工具");
                return;
            }

            ClassifyAndFill(items);

            // Runs after ClassifyAndFill because that method replaces the status text; the unread
            // files are appended to it.
            if (errors.Count > 0)
            {
                lblStatus.Text += "（" + errors.Count + " 个文件未读取：" + string.Join("；", errors) + "）";
            }
        }

        /// <summary>把每个文件按 AI / 启发式判定的类型放进对应文本框。</summary>
        private void ClassifyAndFill(List<ImportItem> items)
        {
            int nNotice = 0, nSpec = 0, nPrior = 0;

            // AI 判定（优先）
            Dictionary<string, string> aiMap = TryAiClassify(items);
            // A null map means the AI step was skipped or failed. A non-null map may still lack
            // some names, and those files fall back to HeuristicRole one by one: if the model
            // returns only a.pdf, then b.docx is judged by its name and text.
            bool aiOk = aiMap != null;

            foreach (ImportItem it in items)
            {
                string role;
                if (aiOk && aiMap.TryGetValue(it.Name, out string r2))
                {
                    role = r2;
                }
                else
                {
                    role = HeuristicRole(it.Name, it.Text);
                }

                // Each file is tagged with its name and appended, so repeated imports accumulate
                // until the boxes are cleared. Any role other than notice or prior lands in the
                // application box.
                string payload = "【来源：" + it.Name + "】\n" + it.Text + "\n\n";
                if (role == "notice")
                {
                    txtOffice.AppendText(payload);
                    nNotice++;
                }
                else if (role == "prior")
                {
                    txtPrior.AppendText(payload);
                    nPrior++;
                }
                else
                {
                    txtSpec.AppendText(payload);
                    nSpec++;
                }
            }

            lblStatus.Text = (aiOk ? "AI 已识别" : "按文件名/内容规则识别")
                             + "：通知书 " + nNotice + " 份、五书 " + nSpec + " 份、对比文件 " + nPrior + " 份。";
        }

        /// <summary>
        /// 启发式：先看文件名，再看内容中的通知书特征和对比文件特征（公开号 + 专利号且无「本发明」），
        /// 其余一律视为申请人五书文稿。
        /// </summary>
        private static string HeuristicRole(string name, string text)
        {
            string n = (name ?? "").ToLowerInvariant();
            string t = text ?? "";
            string tl = t.ToLowerInvariant();

            // File-name rules run before content rules, and notice checks come before prior-art
            // checks, so "对比_审查意见.pdf" is a notice. "D1.pdf" lowers to "d1.pdf" and counts as
            // prior art; lowering leaves Chinese characters unchanged.
            if (n.Contains("通知书") || n.Contains("审查意见") || n.Contains("驳回") || n.Contains("一通") || n.Contains("二通"))
            {
                return "notice";
            }
            if (n.Contains("对比") || n.Contains("prior") || n.Contains("d1") || n.Contains("d2") || n.Contains("现有技术"))
            {
                return "prior";
            }
            if (tl.Contains("审查意见通知书") || (tl.Contains("审查员") && tl.Contains("权利要求")))
            {
                return "notice";
            }
            // Prior art needs both publication-number and patent-number wording and no "本发明".
            // Anything the earlier rules miss is treated as application documents.
            if (tl.Contains("公开号") && tl.Contains("专利号") && !tl.Contains("本发明"))
            {
                return "prior";
            }
            return "fivedoc";
        }

        /// <summary>从文档中提取结构标签（供 AI 判断文档类型用）。</summary>
        private static string ExtractStructuralHints(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return "（无内容）";
            // Only the first 3000 characters are scanned. The tags are substring tests, so a text
            // whose only title is "说明书摘要" gets both "说明书" and "说明书摘要".
            string t = text.Length > 3000 ? text.Substring(0, 3000) : text;
            string tl = t.ToLowerInvariant();
            List<string> hints = new List<string>();
            if (tl.Contains("说明书")) hints.Add("说明书");
            if (tl.Contains("权利要求书")) hints.Add("权利要求书");
            if (tl.Contains("说明书摘要")) hints.Add("说明书摘要");
            if (tl.Contains("说明书附图")) hints.Add("说明书附图");
            if (tl.Contains("摘要附图")) hints.Add("摘要附图");
            if (tl.Contains("技术领域") || tl.Contains("背景技术") || tl.Contains("发明内容") || tl.Contains("具体实施方式")) hints.Add("说明书章节");
            if (tl.Contains("根据权利要求")) hints.Add("权项引用");
            if (tl.Contains("审查意见通知书") || (tl.Contains("审查员") && tl.Contains("专利法"))) hints.Add("审查意见要素");
            if (tl.Contains("公开号") || tl.Contains("专利号") || tl.Contains("现有技术") || tl.Contains("对比文件")) hints.Add("对比文件要素");
            return hints.Count > 0 ? string.Join("、", hints) : "（无明显结构标签）";
        }

        private static Dictionary<string, string> TryAiClassify(List<ImportItem> items)
        {
            try
            {
                AiConfig cfg = AiConfig.Load(AiConfig.DefaultConfigPath());
                // Returns null, and so sends every file to the heuristic, when the config is
                // missing or disabled or lacks an endpoint or model.
                if (cfg == null || !cfg.enabled || string.IsNullOrWhiteSpace(cfg.endpoint) || string.IsNullOrWhiteSpace(cfg.model))
                {
                    return null;
                }

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("以下是导入的若干文件。请根据文件名、文件结构标签和开头片段，判断每份文件属于哪一类材料。");
                sb.AppendLine("仅输出 JSON 数组，不要输出其他文字。每个数组元素含两个字段：file（文件名，原样照搬）、role（取值之一：notice / fivedoc / prior）。");
                sb.AppendLine();
                sb.AppendLine("分类定义：");
                sb.AppendLine("- notice（审查意见通知书）：国家知识产权局发出的审查意见通知书、一通、二通等；通常含「审查意见通知书」「审查员」「根据专利法」等。");
                sb.AppendLine("- fivedoc（申请人五书文稿）：专利申请文件，包括说明书、权利要求书、说明书摘要、说明书附图、摘要附图；通常会在开头或页眉写明「说明书」「权利要求书」「说明书摘要」「说明书附图」「摘要附图」，或含「技术领域」「背景技术」「发明内容」「具体实施方式」「根据权利要求」等。");
                sb.AppendLine("- prior（对比文件/现有技术）：用于对比的现有专利或文献；通常含「公开号」「专利号」「现有技术」「对比文件」等。");
                sb.AppendLine();
                sb.AppendLine("重要提示：五书文稿经常是多个独立文件/部分组成的，每份文件开头或页眉会有明确的部分名称（如「说明书」「权利要求书」），请优先依据这些标题判断；不要仅凭片段里出现「方法」「装置」就归为对比文件。");
                sb.AppendLine();

                for (int i = 0; i < items.Count; i++)
                {
                    // Each file is sent with its 1-based number, its name, the tags from its first
                    // 3000 characters and its first 800 characters.
                    string prefix = items[i].Text.Length > 800 ? items[i].Text.Substring(0, 800) : items[i].Text;
                    string hints = ExtractStructuralHints(items[i].Text);
                    sb.AppendLine("[" + (i + 1) + "] 文件名：" + items[i].Name);
                    sb.AppendLine("结构标签：" + hints);
                    sb.AppendLine("片段：" + prefix);
                    sb.AppendLine();
                }

                // Waits for the reply on the calling thread, so the window does not respond until
                // the model answers or the call fails.
                string json = AiClient.ChatAsync(cfg, "你是专利文档分类助手，严格按分类定义和结构标签判断，只输出要求的 JSON 数组。", sb.ToString()).GetAwaiter().GetResult();
                if (string.IsNullOrWhiteSpace(json)) return null;

                json = json.Trim();
                // Keeps only the span from the first [ to the last ], so a reply wrapped in prose
                // or a code fence still parses. A reply with no such pair gives null.
                int a = json.IndexOf('[');
                int b = json.LastIndexOf(']');
                if (a < 0 || b < a) return null;
                json = json.Substring(a, b - a + 1);

                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(List<ClsItem>));
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    List<ClsItem> arr = (List<ClsItem>)ser.ReadObject(ms);
                    if (arr == null) return null;
                    // Names match case-insensitively. If the model lists a file twice the later
                    // role wins, and entries without a file name are dropped.
                    Dictionary<string, string> map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (ClsItem it in arr)
                    {
                        if (it != null && !string.IsNullOrEmpty(it.file))
                        {
                            map[it.file] = NormalizeRole(it.role);
                        }
                    }
                    return map.Count > 0 ? map : null;
                }
            }
            catch
            {
                // Any network, parse or cast failure means no AI result rather than an error shown
                // to the user.
                return null;
            }
        }

        /// <summary>
        /// Accepts English or Chinese labels in any case, so "Prior Art" gives prior. Empty or
        /// unknown labels become fivedoc, the same default the heuristic uses.
        /// </summary>
        private static string NormalizeRole(string r)
        {
            if (string.IsNullOrWhiteSpace(r)) return "fivedoc";
            string x = r.ToLowerInvariant();
            if (x.Contains("notice") || x.Contains("通知书") || x.Contains("审查意见")) return "notice";
            if (x.Contains("prior") || x.Contains("对比")) return "prior";
            return "fivedoc";
        }

        /// <summary>按技能组装上下文调用 AI，在 AiPreviewForm 预览窗口确认后插入文档对应章节。</summary>
        private void RunSkill(string skillName, string sectionTitle)
        {
            try
            {
                List<string> parts = new List<string>();
                // Labelled parts go in the fixed order notice, application, prior art and are
                // joined with a blank line; empty boxes are left out.
                if (!string.IsNullOrWhiteSpace(txtOffice.Text))
                {
                    parts.Add("【审查意见通知书】\n" + txtOffice.Text);
                }
                if (!string.IsNullOrWhiteSpace(txtSpec.Text))
                {
                    parts.Add("【五书文稿（申请人文件）】\n" + txtSpec.Text);
                }
                if (!string.IsNullOrWhiteSpace(txtPrior.Text))
                {
                    parts.Add("【对比文件】\n" + txtPrior.Text);
                }

                if (parts.Count == 0)
                {
                    MessageBox.Show("请先导入或粘贴至少一类材料（审查意见通知书 / 五书文稿 / 对比文件）。", "专利工具");
                    return;
                }

                string context = string.Join("\n\n", parts);
                string result = new AiWriter().Assist(skillName, context);
                if (string.IsNullOrEmpty(result))
                {
                    MessageBox.Show("AI 未返回结果。请确认已在「AI 配置」填写 endpoint/model、将 enabled 设为 true，并保存 AiConfig.json。", "专利工具");
                    return;
                }

                // Nothing is written unless the preview closes with OK. The text inserted is
                // result as AiWriter returned it.
                using (AiPreviewForm preview = new AiPreviewForm("AI答复 · " + skillName, result))
                {
                    if (preview.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }
                }

                AiWriteHelper.InsertOrCreateSection(Globals.ThisAddIn.Application.ActiveDocument, sectionTitle, result);
                MessageBox.Show("已生成并插入到文档章节「" + sectionTitle + "」（可在文档中核对，Ctrl+Z 可撤销）。", "专利工具");
            }
            catch (Exception ex)
            {
                // Errors from the AI call, the preview or the insertion end here as a message and
                // go no further.
                MessageBox.Show("AI 答复操作失败：" + ex.Message, "专利工具");
            }
        }

        public OfficeActionForm()
        {
            // Must run first, since it creates the text boxes and status label that every other
            // method uses.
            InitializeComponent();
        }

        /// <summary>
        /// grid is added last and then brought to the front so that, being Fill-docked, it takes
        /// only the space left by the panels docked at the top and bottom. Esc triggers the close
        /// button through CancelButton.
        /// </summary>
        private void InitializeComponent()
        {
            this.Text = "AI 答复审查意见";
            this.Width = 920;
            this.Height = 720;
            this.MinimumSize = new Size(720, 560);
            this.StartPosition = FormStartPosition.CenterScreen;

            // 操作说明
            Label tip = new Label
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                Margin = new Padding(10, 8, 10, 4),
                ForeColor = Color.FromArgb(80, 80, 80),
                Text = "可一次性选中多份材料（审查意见通知书 / 五书文稿 / 对比文件），系统会自动判断每份文件属于哪一类。\n"
                       + "导入材料仅作 AI 上下文，不会写入当前文档；AI 生成内容为辅助草案，最终需代理人把关。"
            };
            this.Controls.Add(tip);

            FlowLayoutPanel pnlTop = new FlowLayoutPanel
            {
                Dock = DockStyle.Top,
                FlowDirection = FlowDirection.LeftToRight,
                Height = 40,
                Padding = new Padding(8, 2, 8, 2),
                BackColor = Color.FromArgb(245, 247, 250)
            };
            Button btnImport = new Button { Text = "导入材料（可多选）", AutoSize = true, Height = 30 };
            btnImport.Click += (s, e) => ImportMany();
            Button btnClearAll = new Button { Text = "全部清空", AutoSize = true, Height = 30 };
            btnClearAll.Click += (s, e) => { txtOffice.Clear(); txtSpec.Clear(); txtPrior.Clear(); lblStatus.Text = "已清空所有材料。"; };
            pnlTop.Controls.Add(btnImport);
            pnlTop.Controls.Add(btnClearAll);
            this.Controls.Add(pnlTop);

            lblStatus = new Label
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                Margin = new Padding(10, 2, 10, 2),
                ForeColor = Color.FromArgb(0, 110, 60),
                Text = "尚未导入材料。"
            };
            this.Controls.Add(lblStatus);

            // 底部操作按钮
            FlowLayoutPanel pnlBottom = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.LeftToRight,
                Height = 52,
                Padding = new Padding(8, 8, 8, 8),
                BackColor = Color.FromArgb(238, 238, 238)
            };
            pnlBottom.Controls.Add(MakeActionBtn("解析审查意见", () => RunSkill("审查意见解析", "审查意见解析")));
            pnlBottom.Controls.Add(MakeActionBtn("生成意见陈述书", () => RunSkill("意见陈述书生成", "意见陈述书")));
            pnlBottom.Controls.Add(MakeActionBtn("权项修改建议", () => RunSkill("权项修改建议", "权项修改建议")));
            pnlBottom.Controls.Add(MakeActionBtn("区别特征提取", () => RunSkill("区别特征提取", "区别技术特征")));
            pnlBottom.Controls.Add(MakeActionBtn("对比文件解读", () => RunSkill("对比文件解读", "对比文件解读")));
            Button btnClose = new Button { Text = "关闭", DialogResult = DialogResult.Cancel, AutoSize = true, Height = 34 };
            pnlBottom.Controls.Add(btnClose);
            this.Controls.Add(pnlBottom);

            // 三个材料输入区（通知书 / 五书 / 对比文件 各占三分之一）
            TableLayoutPanel grid = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 3,
                Padding = new Padding(8),
                BackColor = Color.White
            };
            grid.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33F));
            grid.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33F));
            grid.RowStyles.Add(new RowStyle(SizeType.Percent, 33.34F));

            grid.Controls.Add(MakeInputBlock("审查意见通知书（自动识别填入）", out txtOffice), 0, 0);
            grid.Controls.Add(MakeInputBlock("五书文稿（说明书 / 权利要求书 / 摘要等，自动识别填入）", out txtSpec), 0, 1);
            grid.Controls.Add(MakeInputBlock("对比文件（自动识别填入）", out txtPrior), 0, 2);

            this.Controls.Add(grid);
            grid.BringToFront();
            this.CancelButton = btnClose;
        }
    }
}
