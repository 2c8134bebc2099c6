/*
 * Sends one system message and one user message to an OpenAI-compatible chat completions endpoint
 * and returns the text of the first choice. The DataContract classes mirror the wire JSON:
 * ChatRequest is serialized into the POST body and ChatResponse is read back, with member names
 * used as the JSON keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;

namespace PatentDocChecker
{
    /// <summary>OpenAI 兼容 Chat Completions 调用（支持 vLLM / Ollama / OpenAI / 云端大模型）。</summary>
    internal static class AiClient
    {
        [DataContract]
        internal class ChatMessage
        {
            [DataMember] public string role;
            [DataMember] public string content;
        }

        [DataContract]
        internal class ChatRequest
        {
            [DataMember] public string model;
            [DataMember] public List<ChatMessage> messages;
            /// <summary>
            /// Fixed at zero, both here and again in ChatAsync.
            /// </summary>
            [DataMember] public double temperature = 0.0;
        }

        [DataContract]
        internal class ChatResponse
        {
            [DataMember] public List<Choice> choices { get; set; }
        }

        [DataContract]
        internal class Choice
        {
            [DataMember] public ChatMessage message { get; set; }
        }

        /// <summary>
        /// 调用大模型；system/user 为最终提示词。返回模型回复文本。
        /// </summary>
        public static async Task<string> ChatAsync(AiConfig cfg, string systemPrompt, string userPrompt)
        {
            // A new client per call, so the timeout and authorization header set below apply only
            // to this request.
            using (var http = new HttpClient())
            {
                // A zero or negative configured value falls back to 60000 ms.
                http.Timeout = TimeSpan.FromMilliseconds(cfg.timeoutMs > 0 ? cfg.timeoutMs : 60000);

                var payload = new ChatRequest
                {
                    model = cfg.model,
                    temperature = 0.0,
                    messages = new List<ChatMessage>
                    {
                        new ChatMessage { role = "system", content = systemPrompt ?? "" },
                        new ChatMessage { role = "user", content = userPrompt ?? "" }
                    }
                };

                string json;
                using (var ms = new MemoryStream())
                {
                    var ser = new DataContractJsonSerializer(typeof(ChatRequest));
                    ser.WriteObject(ms, payload);
                    json = Encoding.UTF8.GetString(ms.ToArray());
                }

                var content = new StringContent(json, Encoding.UTF8, "application/json");
                // No Authorization header is sent when the key is empty, as with local servers
                // that need none.
                if (!string.IsNullOrEmpty(cfg.apiKey))
                    http.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", cfg.apiKey);

                var url = cfg.endpoint.TrimEnd('/') + "/chat/completions";
                var resp = await http.PostAsync(url, content).ConfigureAwait(false);
                // Throws on a non-2xx status; callers treat that as a failed call.
                resp.EnsureSuccessStatusCode();

                var body = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(body)))
                {
                    var ser = new DataContractJsonSerializer(typeof(ChatResponse));
                    var obj = (ChatResponse)ser.ReadObject(ms);
                    // An empty choices list or a missing message yields "", which callers read as
                    // no result.
                    if (obj?.choices != null && obj.choices.Count > 0 && obj.choices[0].message != null)
                        return obj.choices[0].message.content ?? "";
                }
                return "";
            }
        }
    }
}
