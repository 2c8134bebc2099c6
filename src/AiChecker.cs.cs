/*
 * Runs an optional model review of the parsed document and turns the model's JSON reply into
 * findings that sit alongside the rule-based checks. Check reads the AI settings first. When they
 * are enabled and name both an endpoint and a model, it builds a prompt from the numbered
 * non-empty paragraphs and the enabled sensitive-word list, sends it through AiClient
 * synchronously, and passes the reply to ParseFindings. A failure in either the call or the
 * parsing produces fewer findings or none, never an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace PatentDocChecker
{
    /// <summary>
    /// AI 检查器（大模型作为专利律师，逐条核查问题与隐患）。
    /// 调用失败或未启用时降级为空，不影响正则检查结果。
    /// </summary>
    public class AiChecker : IDocumentChecker
    {
        /// <summary>
        /// Shape of one element of the JSON array the model is expected to return; the property
        /// names are the JSON keys as written, so a reply using other key names leaves these at
        /// their defaults.
        /// </summary>
        [DataContract]
        private class AiFinding
        {
            [DataMember] public int para { get; set; }
            [DataMember] public string text { get; set; }
            [DataMember] public string severity { get; set; }
            [DataMember] public string message { get; set; }
            [DataMember] public string suggestion { get; set; }
        }

        public List<Finding> Check(DocumentParser parser)
        {
            var findings = new List<Finding>();
            var cfg = AiConfig.Load(AiConfig.DefaultConfigPath());
            // A missing endpoint or model turns the check off just like the enabled flag does; an
            // empty list is returned, not null.
            if (cfg == null || !cfg.enabled || string.IsNullOrWhiteSpace(cfg.endpoint) || string.IsNullOrWhiteSpace(cfg.model))
                return findings;

            try
            {
                var userPrompt = BuildUserPrompt(parser);
                // Blocks on the async call; errors from HTTP, a timeout or a non-success status
                // all end in the catch below.
                var result = AiClient.ChatAsync(cfg,
                    cfg.systemPrompt ?? "",
                    userPrompt).GetAwaiter().GetResult();
                if (!string.IsNullOrWhiteSpace(result))
                    findings.AddRange(ParseFindings(parser, result));
            }
            catch (Exception) { /* 降级：不影响 */ }

            return findings;
        }

        private static string BuildUserPrompt(DocumentParser parser)
        {
            var sb = new StringBuilder();
            sb.AppendLine("请检查以下专利文档（按段落给出，段落号从 1 开始）：");
            sb.AppendLine();
            foreach (var p in parser.Paragraphs)
            {
                // Blank paragraphs are skipped, so the bracketed numbers can have gaps; each line
                // reads like "[3] text".
                if (string.IsNullOrWhiteSpace(p.CleanText)) continue;
                sb.AppendFormat("[{0}] {1}", p.Index, p.CleanText);
                sb.AppendLine();
            }
            // 引入本地“政治敏感词库”作为必查清单，交给 AI 优先核查（本地匹配 + AI 双保险）
            try
            {
                var sensitivePath = SensitiveWordsConfig.DefaultConfigPath();
                // Creates the word-list file if it is absent, so Load has something to read.
                SensitiveWordsConfig.EnsureDefaultConfig(sensitivePath);
                var sensitive = SensitiveWordsConfig.Load(sensitivePath);
                if (sensitive != null && sensitive.enabled && sensitive.words != null && sensitive.words.Count > 0)
                {
                    sb.AppendLine();
                    sb.AppendLine("此外，请重点核查以下政治敏感词是否出现在文档中（专利文件不应包含政治性、意识形态性表述）：");
                    foreach (var w in sensitive.words)
                        if (!string.IsNullOrWhiteSpace(w)) sb.AppendLine("- " + w);
                }
            }
            catch { /* 词库失败不阻塞主流程 */ }
            return sb.ToString();
        }

        private static List<Finding> ParseFindings(DocumentParser parser, string content)
        {
            var findings = new List<Finding>();
            // The reply is cut down to its JSON array before deserializing; a reply with no usable
            // text yields no findings.
            var json = StripToArray(content).Trim();
            if (string.IsNullOrWhiteSpace(json)) return findings;

            try
            {
                List<AiFinding> list;
                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    var ser = new DataContractJsonSerializer(typeof(List<AiFinding>));
                    list = (List<AiFinding>)ser.ReadObject(ms);
                }
                if (list == null) return findings;

                foreach (var f in list)
                {
                    if (f == null) continue;
                    int para = f.para;
                    string quote = f.text ?? "";
                    string sev = string.IsNullOrWhiteSpace(f.severity) ? "提示" : f.severity;

                    // Fallback highlight is the first two characters of the paragraph, used when
                    // the quote is empty or not found in it.
                    int start = 0, len = 2;  // 默认：标记段首
                    // para is read as a 1-based position in parser.Paragraphs, so para 3 selects
                    // Paragraphs[2] and the quote is searched for in that paragraph's CleanText.
                    if (para >= 1 && para <= parser.Paragraphs.Count)
                    {
                        var p = parser.Paragraphs[para - 1];
                        int pos = string.IsNullOrEmpty(quote) ? -1 : p.CleanText.IndexOf(quote);
                        if (pos >= 0) { start = pos; len = quote.Length; }
                    }
                    else
                    {
                        // Out-of-range numbers, including 0 when the key is absent, are pinned to
                        // the first paragraph's index, or 1 if there are no paragraphs.
                        para = parser.Paragraphs.Count > 0 ? parser.Paragraphs[0].Index : 1;
                    }

                    findings.Add(new Finding
                    {
                        ParagraphIndex = para,
                        Start = start,
                        Length = len,
                        Category = "AI检查",
                        Severity = sev,
                        Message = f.message ?? "AI 发现疑似问题",
                        Suggestion = f.suggestion ?? "请核对。"
                    });
                }
            }
            catch { /* JSON 解析失败则跳过 */ }

            return findings;
        }

        /// <summary>
        /// First tries the span from the first '[' to the last ']', so "Result: [{...}] done" gives
        /// "[{...}]". Failing that, it returns the inside of the first ``` fenced block with "json"
        /// removed. Otherwise it returns the input unchanged.
        /// </summary>
        private static string StripToArray(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return "";
            int lb = s.IndexOf('[');
            int rb = s.LastIndexOf(']');
            if (lb >= 0 && rb > lb) return s.Substring(lb, rb - lb + 1);
            int fenceOpen = s.IndexOf("```");
            if (fenceOpen >= 0)
            {
                int fenceClose = s.IndexOf("```", fenceOpen + 3);
                if (fenceClose > fenceOpen) return s.Substring(fenceOpen + 3, fenceClose - fenceOpen - 3).Replace("json", "").Trim();
            }
            return s;
        }
    }
}
