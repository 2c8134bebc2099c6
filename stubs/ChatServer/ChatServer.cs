// Stand-in for a language model: a plain OpenAI-compatible chat server (POST …/chat/completions)
// on 127.0.0.1. No model runs here; each reply is computed from the request:
// - the AI check's request (「请检查以下专利文档…」, paragraphs "[n] text", words "- word"): a JSON
//   array with an item for each listed paragraph that holds a listed word;
// - a file-classification request ("[i] 文件名：name" with "结构标签：tags"): a JSON array of roles;
// - anything else (a writing skill): the material after the instruction, laid out under
//   【发明内容】/【具体实施方式】 where the system prompt asks for them, else as it came.
// Usage: ChatServer.exe PORT, then AiConfig.json's endpoint is http://127.0.0.1:PORT/v1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace ChatServer
{
    [DataContract] public class Message { [DataMember] public string role; [DataMember] public string content; }
    [DataContract] public class Request { [DataMember] public List<Message> messages; }
    [DataContract] public class Choice { [DataMember] public Message message; }
    [DataContract] public class Response { [DataMember] public List<Choice> choices; }

    [DataContract]
    public class CheckItem
    {
        [DataMember] public int para; [DataMember] public string text; [DataMember] public string severity;
        [DataMember] public string message; [DataMember] public string suggestion;
    }

    [DataContract] public class FileRole { [DataMember] public string file; [DataMember] public string role; }

    public class Server
    {
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>How many chat requests it has answered.</summary>
        public int Requests { get; private set; }

        public Server(int port)
        {
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); } catch { return; }
                try
                {
                    if (ctx.Request.HttpMethod != "POST" || !ctx.Request.Url.AbsolutePath.EndsWith("/chat/completions"))
                    {
                        ctx.Response.StatusCode = 404;
                        continue;
                    }
                    var req = Read<Request>(ctx.Request.InputStream);
                    // Only messages is read from the request, so the model name and every other
                    // field are ignored; the OpenAI API requires a model and rejects an unknown
                    // one.
                    string system = req.messages.FirstOrDefault(m => m.role == "system")?.content ?? "";
                    string user = req.messages.LastOrDefault(m => m.role == "user")?.content ?? "";
                    Requests++;
                    // The reply holds only choices with one assistant message, unlike an OpenAI
                    // chat completion, which also carries id, model and usage fields.
                    var reply = new Response { choices = new List<Choice> { new Choice { message = new Message { role = "assistant", content = Reply(system, user) } } } };
                    byte[] body = Write(reply);
                    ctx.Response.ContentType = "application/json; charset=utf-8";
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                }
                catch (Exception) { ctx.Response.StatusCode = 400; }
                finally { ctx.Response.Close(); }
            }
        }

        public static string Reply(string system, string user)
        {
            if (user.Contains("文件名：") && user.Contains("结构标签："))
            {
                var roles = Regex.Matches(user, @"^\[\d+\] 文件名：(.*?)\r?\n结构标签：(.*?)\r?$", RegexOptions.Multiline).Cast<Match>()
                    .Select(m => new FileRole { file = m.Groups[1].Value, role = Role(m.Groups[2].Value) }).ToList();
                return Encoding.UTF8.GetString(Write(roles));
            }
            if (user.StartsWith("请检查以下专利文档"))
            {
                var paras = Regex.Matches(user, @"^\[(\d+)\] (.*?)\r?$", RegexOptions.Multiline).Cast<Match>().ToList();
                var words = Regex.Matches(user, @"^- (.+?)\r?$", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                var items = new List<CheckItem>();
                foreach (var p in paras)
                    foreach (var w in words.Where(w => p.Groups[2].Value.Contains(w)))
                        items.Add(new CheckItem { para = int.Parse(p.Groups[1].Value), text = w, severity = "错误", message = "出现敏感词「" + w + "」", suggestion = "请删除或改为中性的技术表述。" });
                return Encoding.UTF8.GetString(Write(items));
            }
            string material = system.Length > 0 && user.StartsWith(system) ? user.Substring(system.Length).TrimStart('\r', '\n') : user;
            if (!system.Contains("【发明内容】") || !system.Contains("【具体实施方式】")) return material;
            var lines = material.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            return "【发明内容】\n" + lines.FirstOrDefault() + "\n【具体实施方式】\n" + string.Join("\n", lines.Skip(1));
        }

        private static string Role(string tags) =>
            tags.Contains("审查意见要素") ? "notice" : tags.Contains("对比文件要素") && !tags.Contains("说明书章节") ? "prior" : "fivedoc";

        private static T Read<T>(Stream s) => (T)new DataContractJsonSerializer(typeof(T)).ReadObject(s);

        private static byte[] Write<T>(T o)
        {
            using (var ms = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(ms, o);
                return ms.ToArray();
            }
        }

        public void Stop() => _listener.Stop();

        private static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8000;
            new Server(port);
            Console.WriteLine("AI 替身服务已启动：http://127.0.0.1:" + port + "/v1 （Ctrl+C 结束）");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
