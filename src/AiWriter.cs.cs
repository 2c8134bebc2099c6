/*
 * Asks the model to produce or rework text for a given mode. It returns the trimmed reply, or null
 * when the input is blank, AI is off or unconfigured, the call fails, or the reply is empty.
 */
using System;

namespace PatentDocChecker
{
    /// <summary>
    /// AI 撰写补全：根据当前文档内容调用大模型生成专利文书（说明书/权利要求/摘要）。
    /// </summary>
    public class AiWriter : IAiWriter
    {
        public string Assist(string mode, string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            var cfg = AiConfig.Load(AiConfig.DefaultConfigPath());
            if (cfg == null || !cfg.enabled || string.IsNullOrWhiteSpace(cfg.endpoint) || string.IsNullOrWhiteSpace(cfg.model))
                return null;

            // 默认系统提示词
            var sys = cfg.systemPrompt ?? "";
            // 无同名技能时，以 mode 本身作为任务描述
            var task = mode;
            // 若选中了同名技能，以技能提示词为系统提示（技能即“提示词”）
            if (cfg.skills != null)
                foreach (var s in cfg.skills)
                    if (s != null && string.Equals(s.name, mode, StringComparison.OrdinalIgnoreCase))
                    { sys = s.prompt; task = sys; break; }

            try
            {
                // 把任务描述拼进 user 提示，保证模型按 mode 执行
                var userInstruction = task + "\n\n" + text;
                // A skill matching mode (case ignored, first match wins) supplies its prompt as
                // both the system prompt and the task line. With no match, mode itself leads the
                // message: mode "润色" sends "润色", a blank line, then the text.
                var raw = AiClient.ChatAsync(cfg, sys ?? "", userInstruction).GetAwaiter().GetResult();
                return string.IsNullOrWhiteSpace(raw) ? null : raw.Trim();
            }
            catch (Exception) { return null; }
        }
    }
}
