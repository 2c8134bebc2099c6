/*
 * Reads a user word list from SensitiveWords.json and reports each listed word found in a document
 * paragraph. Check first makes sure the file exists and then loads it. A load error becomes a
 * single finding instead of an exception, and a disabled or empty list gives no findings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace PatentDocChecker
{
    [DataContract]
    public class SensitiveWordsConfig
    {
        [DataMember] public bool enabled = true;
        /// <summary>
        /// Loaded without running initializers, so a file lacking words yields null and one lacking
        /// enabled yields false; Check treats both as nothing to check.
        /// </summary>
        [DataMember] public List<string> words = new List<string>();

        public static string DefaultConfigPath() => UserConfigHelper.UserPath("SensitiveWords.json");

        /// <summary>
        /// path is not used. The default JSON, enabled with an empty list, goes to
        /// UserConfigHelper.EnsureDefault under the fixed file name.
        /// </summary>
        public static void EnsureDefaultConfig(string path)
        {
            UserConfigHelper.EnsureDefault("SensitiveWords.json", DefaultJsonString());
        }

        public static SensitiveWordsConfig Load(string path)
        {
            if (!File.Exists(path))
            {
                // A missing or unreadable file gives the constructor defaults: enabled with an
                // empty word list, so the check finds nothing. A file that is not valid JSON
                // throws, so callers can say so.
                return new SensitiveWordsConfig();
            }
            try
            {
                DataContractJsonSerializer ser =
                    new DataContractJsonSerializer(typeof(SensitiveWordsConfig));
                using (FileStream fs = File.OpenRead(path))
                {
                    SensitiveWordsConfig cfg = (SensitiveWordsConfig)ser.ReadObject(fs);
                    return cfg ?? new SensitiveWordsConfig();
                }
            }
            catch (IOException)
            {
                return new SensitiveWordsConfig();
            }
        }

        /// <summary>写入失败时抛出异常，由调用方提示。</summary>
        public void Save(string path)
        {
            // File.Create truncates an existing file, so the whole config is replaced; I/O errors
            // propagate to the caller.
            DataContractJsonSerializer ser =
                new DataContractJsonSerializer(typeof(SensitiveWordsConfig));
            using (FileStream fs = File.Create(path))
            {
                ser.WriteObject(fs, this);
            }
        }

        private static string DefaultJsonString()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                DataContractJsonSerializer ser =
                    new DataContractJsonSerializer(typeof(SensitiveWordsConfig));
                ser.WriteObject(ms, new SensitiveWordsConfig());
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }

    public class SensitiveWordChecker : IDocumentChecker
    {
        public List<Finding> Check(DocumentParser parser)
        {
            List<Finding> findings = new List<Finding>();
            string cfgPath = SensitiveWordsConfig.DefaultConfigPath();
            SensitiveWordsConfig.EnsureDefaultConfig(cfgPath);
            SensitiveWordsConfig cfg;
            try { cfg = SensitiveWordsConfig.Load(cfgPath); }
            catch (Exception ex)
            {
                // A load failure becomes one zero-length finding on paragraph 1 with severity 警告,
                // unlike word hits, which are 错误. The check stops there.
                findings.Add(new Finding
                {
                    ParagraphIndex = 1,
                    Start = 0,
                    Length = 0,
                    Category = "政治敏感词",
                    Severity = "警告",
                    Message = "敏感词配置文件读取失败，未做敏感词检查：" + ex.Message,
                    Suggestion = "请修正 SensitiveWords.json 的格式，或在「敏感词配置」中重新保存词表。"
                });
                return findings;
            }
            if (cfg == null || !cfg.enabled || cfg.words == null || cfg.words.Count == 0)
            {
                return findings;
            }

            foreach (ParsedParagraph p in parser.Paragraphs)
            {
                if (string.IsNullOrEmpty(p.CleanText))
                {
                    continue;
                }
                foreach (string word in cfg.words)
                {
                    // Blank entries are skipped, since an empty string would match at offset 0 of
                    // every paragraph.
                    if (string.IsNullOrWhiteSpace(word))
                    {
                        continue;
                    }
                    // The ordinal search is case-sensitive and finds only the first occurrence, so
                    // a word appearing three times in a paragraph gives one finding at its first
                    // offset. A word listed twice gives two findings.
                    int i = p.CleanText.IndexOf(word, StringComparison.Ordinal);
                    if (i >= 0)
                    {
                        findings.Add(new Finding
                        {
                            ParagraphIndex = p.Index,
                            Start = i,
                            Length = word.Length,
                            Category = "政治敏感词",
                            Severity = "错误",
                            Message = "文档中出现疑似政治敏感词：「" + word + "」。专利文件应保持技术中立，不应包含政治性、意识形态性表述。",
                            Suggestion = "请核对并删除该词，或替换为中性的技术表述。"
                        });
                    }
                }
            }

            return findings;
        }
    }
}
