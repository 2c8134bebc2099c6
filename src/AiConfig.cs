/*
 * Holds the AI assistant settings and a list of named prompt skills, stored as JSON by
 * DataContractJsonSerializer under the DataMember field names. EnsureDefaultConfig seeds the user
 * file through UserConfigHelper with JSON built by DefaultJsonString, which is the default
 * settings plus the built-in skills. Load reads the file back, appends any built-in skill the file
 * lacks, and never throws: a missing or unparsable file yields a new AiConfig whose skills list is
 * null, while a parsed file always comes back with a non-null list. Save rewrites the whole file
 * from the current object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace PatentDocChecker
{
    /// <summary>AI 助手配置，持久化于用户 AppData 目录下的 AiConfig.json（与 RulesConfig.json 同目录）。</summary>
    [DataContract]
    public class AiConfig
    {
        /// <summary>
        /// endpoint, model and apiKey start empty, but a parsed file that lacks one of them leaves
        /// it null, because the serializer does not run these initializers.
        /// </summary>
        [DataMember] public string endpoint = "";
        [DataMember] public string model = "";
        [DataMember] public string apiKey = "";
        /// <summary>
        /// Timeout in milliseconds; 60000 is 60 seconds.
        /// </summary>
        [DataMember] public int timeoutMs = 60000;
        /// <summary>
        /// Set from the constant below, so a fresh AiConfig and the seeded default file both carry
        /// the full default prompt.
        /// </summary>
        [DataMember] public string systemPrompt = DefaultSystemPrompt;

        /// <summary>AI 技能条目：名称 + 系统提示词</summary>
        [DataContract]
        public class AiSkill
        {
            /// <summary>
            /// name is the key Load compares, ignoring case, when it merges built-in skills.
            /// </summary>
            [DataMember] public string name { get; set; } = "";
            [DataMember] public string prompt { get; set; } = "";
        }

        /// <summary>
        /// Starts false, so the seeded default file has the assistant switched off.
        /// </summary>
        [DataMember] public bool enabled = false;
        /// <summary>
        /// Null on a fresh object; only Load (for a parsed file) and DefaultJsonString set it.
        /// </summary>
        [DataMember] public List<AiSkill> skills;

        /// <summary>AI 系统提示词默认值。</summary>
        public const string DefaultSystemPrompt = "你是专利初审助手，负责检查中国发明专利/实用新型专利初稿的形式与表述问题。重点检查：（1）错别字（形近字、同音错别字、用词不当）；（2）句子歧义、指代不明、成分残缺等语病；（3）语义层面的逻辑矛盾、表述不清、缺少必要技术特征等问题；（4）政治敏感词或不恰当的政治性、意识形态性表述——专利文档应保持技术中立，不应出现政治性内容。只输出 JSON 数组，每个元素含：para(1-based段落号)、text(问题片段,用于定位)、severity(错误/警告/提示)、message(问题描述)、suggestion(修改建议)。不要输出其他文字。";

        /// <summary>默认 AI 配置文件路径。</summary>
        public static string DefaultConfigPath()
        {
            return UserConfigHelper.UserPath("AiConfig.json");
        }

        /// <summary>默认技能列表。</summary>
        public static List<AiSkill> DefaultSkills()
        {
            // Builds a new list on each call, so callers may change the result without affecting
            // later defaults.
            return new List<AiSkill>
            {
                new AiSkill { name = "错别字检查",   prompt = "检查以下专利文本中的错别字（形近字、同音错别字、用词不当），列出问题位置与改正建议。" },
                new AiSkill { name = "句子歧义",     prompt = "检查以下专利文本中是否存在语义歧义、指代不明的句子，给出修改建议。" },
                new AiSkill { name = "语义检查",     prompt = "检查以下专利文本在技术方案描述上是否存在逻辑矛盾、表述不清、缺少必要技术特征等问题。" },
                new AiSkill { name = "政治敏感词检测", prompt = "检查以下专利文本中是否出现政治敏感词或不恰当的政治性、意识形态性表述，专利文档应保持技术中立，不应包含政治性内容。" },
                new AiSkill { name = "权项润色",     prompt = "请在不改变技术方案实质的前提下，润色下列权利要求文本，使其表述更严谨、清晰。" },
                new AiSkill { name = "摘要生成",     prompt = "请根据下列专利内容，撰写一段简洁的发明/实用新型内容摘要。" },
                new AiSkill { name = "说明书补写",   prompt = "以下是中国专利的权利要求书全文。请据此撰写说明书的两部分内容，严格按如下格式输出，不要输出多余说明：\n【发明内容】\n以\"本发明/本实用新型公开了一种……\"开头，用一段话概括技术方案的要点与有益效果。\n【具体实施方式】\n用若干段落详细描述技术方案的具体实现方式，包括各部件/步骤及其连接/顺序关系，使本领域技术人员能够实现。" },
                new AiSkill { name = "章节生成",     prompt = "以下是中国专利文档的全文。请仅输出所要求章节的正文内容（不要重复章节标题，不要输出多余说明），语言符合专利撰写规范：" },
                new AiSkill { name = "提取技术名词", prompt = "以下是中国专利的权利要求书全文。请从中提取需要标注附图标记的技术名词（部件、结构、装置、机构、步骤对象等），每行一个，不要带编号，不要重复，去掉冠词和冗长修饰语，仅保留核心名词。仅输出名词列表，不要输出任何解释。" },
                new AiSkill { name = "审查意见解析", prompt = "以下是一份中国专利审查意见通知书文本。请从中结构化提取并以 JSON 输出，不要输出多余说明：questionedClaims（被质疑的权利要求号数组）、citations（引用的对比文件清单，保留原文编号）、defects（缺陷数组，每项含 claim/权项号、type/缺陷类型如新颖性/创造性/不清楚/公开不充分/缺少必要技术特征/修改超范围/单一性、law/对应法条如 A22.3/A26.4/A33、summary/审查员理由简述）、closestPriorArt（审查员认定的最接近现有技术及区别特征，如有）。" },
                new AiSkill { name = "意见陈述书生成", prompt = "你是中国专利代理人，擅长撰写意见陈述书。以下是：①审查意见通知书要点；②申请人的说明书与权利要求书（五书文稿）；③（可选）对比文件。请起草一份意见陈述书，按以下结构输出，不要输出多余说明：\n一、修改说明（若需修改权项，说明修改依据及不超范围的理由，符合专利法第33条）\n二、关于审查意见的具体答复（针对每条被质疑权项，创造性问题按三步法：确定最接近现有技术→区别技术特征及实际解决的技术问题→非显而易见性；必要时引用说明书依据）\n三、结论（请求撤销驳回/授予专利权）。语言严谨专业，符合专利代理规范。" },
                new AiSkill { name = "权项修改建议", prompt = "以下是中国专利的审查意见通知书与申请人权利要求书/说明书（五书文稿）。请分析审查员指出的新颖性/创造性等缺陷，给出权利要求修改建议：建议将哪些从属权利要求的哪些技术特征合并入独立权利要求以克服缺陷，并给出修改后的独立权利要求示例文本。注意修改必须基于原申请记载、不得超范围（符合专利法第33条）。先给策略说明，再给修改后权项文本。" },
                new AiSkill { name = "区别特征提取", prompt = "以下是中国专利被质疑的权利要求书、审查意见通知书要点，以及对比文件公开内容。请逐条提取「被质疑独立权利要求」相对于「审查员引用的对比文件」的区别技术特征，并说明该区别特征实际解决的技术问题。输出格式：权项X：区别特征1；区别特征2；…… 实际解决的技术问题：……" },
                new AiSkill { name = "对比文件解读", prompt = "以下是一份对比文件（现有技术文献）全文。请提取其公开的技术内容要点，按技术领域、主要技术方案、关键结构/步骤、技术效果进行归纳；并列出其中可用于与本申请权利要求比对的技术特征清单。输出清晰结构化，不要输出多余说明。" }
            };
        }

        /// <summary>确保用户 AppData 下有默认 AI 配置（缺失时迁移原 DLL 旁配置或写默认）。</summary>
        public static void EnsureDefaultConfig(string path)
        {
            // The file is found by name through UserConfigHelper, and an existing user file is
            // left untouched.
            UserConfigHelper.EnsureDefault("AiConfig.json", DefaultJsonString());
        }

        /// <summary>从文件加载 AI 配置；文件不存在或解析失败返回默认空配置。</summary>
        public static AiConfig Load(string path)
        {
            if (!File.Exists(path)) return new AiConfig();
            try
            {
                var ser = new DataContractJsonSerializer(typeof(AiConfig));
                AiConfig cfg;
                // ReadObject returns null for a file holding JSON null; that case gets a fresh
                // object.
                using (var fs = File.OpenRead(path)) cfg = (AiConfig)ser.ReadObject(fs) ?? new AiConfig();
                // Needed because the merge below appends to this list.
                if (cfg.skills == null) cfg.skills = new List<AiSkill>();
                // 合并默认技能：把用户配置里没有的默认技能追加（以名称判重）
                foreach (var d in DefaultSkills())
                {
                    bool exists = false;
                    foreach (var s in cfg.skills)
                        if (s != null && string.Equals(s.name, d.name, StringComparison.OrdinalIgnoreCase)) { exists = true; break; }
                    // Example: a file with 错别字检查 and one user-named skill gets the other thirteen
                    // built-ins appended in default order, while user entries keep their place and
                    // prompt. The merged list stays in memory until Save.
                    if (!exists) cfg.skills.Add(d);
                }
                return cfg;
            }
            catch { return new AiConfig(); }
        }

        /// <summary>把配置写回文件；写入失败时抛出异常，由调用方提示。</summary>
        public void Save(string path)
        {
            // File.Create replaces any existing content of the file.
            using (var fs = File.Create(path))
            {
                var ser = new DataContractJsonSerializer(typeof(AiConfig));
                ser.WriteObject(fs, this);
            }
        }

        /// <summary>
        /// Produces UTF-8 JSON for a default AiConfig with the built-in skills; EnsureDefaultConfig
        /// uses it as the seed text.
        /// </summary>
        private static string DefaultJsonString()
        {
            var c = new AiConfig();
            c.skills = DefaultSkills();
            using (var ms = new MemoryStream())
            {
                var ser = new DataContractJsonSerializer(typeof(AiConfig));
                ser.WriteObject(ms, c);
                return System.Text.Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
