/*
 * Runs keyword and regex rules over a DocumentParser's paragraphs and reports each hit as a
 * Finding. Rules come from RulesConfig.json in the user folder. Load merges the built-in rules
 * from DefaultJson by id and writes the file back when it adds or patches anything. Check loops
 * over the enabled rules and matches each paragraph's CleanText. Each hit records the paragraph
 * index and an offset and length into that text. A rule scoped to claims only looks at paragraphs
 * covered by ParseClaims. ApplyExclusions is a separate later pass: it re-reads the same CleanText
 * and drops findings that overlap an exclusion phrase.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;

namespace PatentDocChecker
{
    // ================== 规则引擎 ==================

    public class RuleEngine : IDocumentChecker
    {
        // ================== 规则数据结构（DataContract 以便 JSON 序列化） ==================

        [DataContract]
        public class Rule
        {
            /// <summary>
            /// id is the key Load merges on. A user rule with a built-in id replaces that built-in
            /// rule, except that an empty scope is filled from it.
            /// </summary>
            [DataMember] public string id { get; set; }
            [DataMember] public string name { get; set; }
            /// <summary>"keyword" 或 "regex"</summary>
            [DataMember] public string type { get; set; }
            /// <summary>提示 / 警告 / 错误</summary>
            [DataMember] public string severity { get; set; }
            /// <summary>
            /// A rule whose JSON omits enabled loads as false and is skipped by Check.
            /// </summary>
            [DataMember] public bool enabled { get; set; }
            [DataMember] public string category { get; set; }
            /// <summary>type=regex 时的正则模式</summary>
            [DataMember] public string pattern { get; set; }
            /// <summary>type=keyword 时的关键词清单</summary>
            [DataMember] public List<string> keywords { get; set; }
            /// <summary>发现问题时的提示文本，可含 {0} 占位符（为命中文本）</summary>
            [DataMember] public string message { get; set; }
            /// <summary>
            /// Check uses 请检查。 only when suggestion is null; an empty string is kept as written,
            /// unlike message and category.
            /// </summary>
            [DataMember] public string suggestion { get; set; }
            /// <summary>检查范围："claims" 表示只检查权利要求，为空/其他表示全文</summary>
            [DataMember] public string scope { get; set; }
        }

        /// <summary>
        /// Root object of RulesConfig.json and of DefaultJson. Load guarantees that rules and
        /// exclusions are non-null in every config it returns.
        /// </summary>
        [DataContract]
        public class RuleConfig
        {
            /// <summary>
            /// Replaced by the built-in version only when Load adds or patches rules and saves.
            /// </summary>
            [DataMember] public string version { get; set; }
            [DataMember] public List<Rule> rules { get; set; }
            /// <summary>例外词/短语列表：命中这些词则不报问题</summary>
            [DataMember] public List<string> exclusions { get; set; }
        }

        /// <summary>默认配置文件路径（用户 AppData 目录下的 RulesConfig.json）。</summary>
        public static string DefaultConfigPath()
        {
            return UserConfigHelper.UserPath("RulesConfig.json");
        }

        /// <summary>确保用户 AppData 下有默认规则配置（首次由原 DLL 旁迁移）。</summary>
        public static void EnsureDefaultConfig(string path)
        {
            // Writes DefaultJson only when no user file exists yet; the location comes from
            // UserConfigHelper by file name.
            UserConfigHelper.EnsureDefault("RulesConfig.json", DefaultJson);
        }

        /// <summary>从文件加载配置；文件不存在或解析失败返回空配置。</summary>
        public static RuleConfig Load(string path)
        {
            RuleConfig cfg;
            // A file that cannot be parsed is never written back, so its rules are not lost.
            bool unreadable = false;
            // Missing file: start from empty lists. The merge below then adds every built-in rule
            // and saves, so the first Load creates the file.
            if (!File.Exists(path))
            {
                cfg = new RuleConfig { rules = new List<Rule>(), exclusions = new List<string>() };
            }
            else
            {
                try
                {
                    var serializer = new DataContractJsonSerializer(typeof(RuleConfig));
                    using (FileStream fs = File.OpenRead(path))
                    {
                        cfg = (RuleConfig)serializer.ReadObject(fs);
                    }
                    // A file holding JSON null yields null here; the lists are filled just below.
                    if (cfg == null) cfg = new RuleConfig();
                }
                catch
                {
                    // A broken file starts from the same empty config as a missing one, so callers
                    // still receive the built-in rules.
                    cfg = new RuleConfig { rules = new List<Rule>(), exclusions = new List<string>() };
                    unreadable = true;
                }
            }
            // Members absent from a parsed file stay null after deserialization, so both lists are
            // filled here.
            if (cfg.rules == null) cfg.rules = new List<Rule>();
            if (cfg.exclusions == null) cfg.exclusions = new List<string>();

            // 合并内置默认规则：把用户配置里没有的默认规则追加进来（用户自定义的同名规则以用户为准）。
            try
            {
                // DefaultJson is parsed on every Load. LoadFromJson returns null on failure, and
                // that skips the merge.
                RuleConfig built = LoadFromJson(DefaultJson);
                if (built != null && built.rules != null && built.rules.Count > 0)
                {
                    bool changed = false;
                    // Each newly added id also goes into presentIds, so an id repeated inside
                    // DefaultJson is appended once.
                    var presentIds = new HashSet<string>();
                    // Null entries and entries without an id never count as present, so they block
                    // no built-in rule.
                    foreach (var r in cfg.rules) { if (r != null && !string.IsNullOrEmpty(r.id)) presentIds.Add(r.id); }
                    foreach (var r in built.rules)
                    {
                        if (r == null || string.IsNullOrEmpty(r.id)) continue;
                        if (!presentIds.Contains(r.id))
                        {
                            // Example: a user file holding only kw_typo_qita gets the other eight
                            // built-in rules appended after it, in DefaultJson order. Disabling a
                            // built-in rule persists, but deleting it from the file brings it back
                            // on the next Load.
                            cfg.rules.Add(r);
                            presentIds.Add(r.id);
                            changed = true;
                        }
                        else
                        {
                            // 同名规则：用户配置未设置 scope 而内置规则有时补齐 scope
                            var exist = cfg.rules.Find(x => x.id == r.id);
                            // Only kw_pat_vague carries a scope in DefaultJson, so it is the only
                            // rule this branch can patch.
                            if (exist != null && string.IsNullOrEmpty(exist.scope) && !string.IsNullOrEmpty(r.scope))
                            {
                                exist.scope = r.scope; changed = true;
                            }
                        }
                    }
                    // Save runs inside this try; a write error is swallowed by the catch below,
                    // and the merged config is still returned.
                    if (changed && !unreadable)
                    {
                        cfg.version = built.version;
                        Save(path, cfg);
                    }
                }
            }
            catch { /* 默认规则解析失败则不合并 */ }

            return cfg;
        }

        /// <summary>
        /// Returns null instead of throwing when the text cannot be parsed.
        /// </summary>
        private static RuleConfig LoadFromJson(string json)
        {
            try
            {
                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    var serializer = new DataContractJsonSerializer(typeof(RuleConfig));
                    return (RuleConfig)serializer.ReadObject(ms);
                }
            }
            catch { return null; }
        }

        /// <summary>把配置写回文件（Add-in 自身有写权限）；写入失败时抛出异常，由调用方提示。</summary>
        public static void Save(string path, RuleConfig config)
        {
            // Rewrites the whole config from memory, with members named by their DataMember names.
            using (FileStream fs = File.Create(path))
            {
                var serializer = new DataContractJsonSerializer(typeof(RuleConfig));
                serializer.WriteObject(fs, config);
            }
        }

        /// <summary>
        /// Built-in rules. Load matches existing files against these ids, so renaming an id makes
        /// Load append the rule again to files that already hold the old one. kw_buzzword_best and
        /// kw_typo_qita give only a pattern and rely on the keyword branch of Check falling back to
        /// it.
        /// </summary>
        private const string DefaultJson = @"{
  ""version"": ""1.0"",
  ""rules"": [
    {
      ""id"": ""kw_buzzword_best"",
      ""name"": ""宣传用语-最佳"",
      ""type"": ""keyword"",
      ""severity"": ""警告"",
      ""enabled"": true,
      ""category"": ""用词规范(自定义)"",
      ""pattern"": ""最佳"",
      ""message"": ""含广告法/审查指南禁用宣传用语「{0}」，建议改为中性、客观的技术描述。"",
      ""suggestion"": ""专利文本应避免商业宣传或效果评价性、绝对化用语。""
    },
    {
      ""id"": ""kw_typo_qita"",
      ""name"": ""错别字-其它"",
      ""type"": ""keyword"",
      ""severity"": ""警告"",
      ""enabled"": true,
      ""category"": ""用词规范(自定义)"",
      ""pattern"": ""其它"",
      ""message"": ""疑似错别字「{0}」，建议改为「其他」"",
      ""suggestion"": ""请核对用词。""
    },
    {
      ""id"": ""re_conj"",
      ""name"": ""连接词相邻错用"",
      ""type"": ""regex"",
      ""severity"": ""警告"",
      ""enabled"": true,
      ""category"": ""用词规范(自定义)"",
      ""pattern"": ""与和|和于|与于"",
      ""message"": ""连接词相邻错用「{0}」"",
      ""suggestion"": ""并列/介词连用不当，请检查连接词。""
    },
    {
      ""id"": ""kw_pat_ad_illegal"",
      ""name"": ""专利禁用-广告法绝对化宣传"",
      ""type"": ""keyword"",
      ""severity"": ""错误"",
      ""enabled"": true,
      ""category"": ""专利禁用语"",
      ""keywords"": [ ""最佳"", ""最优"", ""最好"", ""第一品牌"", ""国家级"", ""最高级"", ""顶级"", ""极品"" ],
      ""message"": ""含广告法/审查指南禁用用语「{0}」，属绝对化或夸大宣传，审查时将被要求删除且可能违反《广告法》。"",
      ""suggestion"": ""改为中性、客观的技术描述，避免使用最高级/绝对化宣传词。""
    },
    {
      ""id"": ""kw_pat_promote"",
      ""name"": ""专利禁用-宣传评价性用语"",
      ""type"": ""keyword"",
      ""severity"": ""警告"",
      ""enabled"": true,
      ""category"": ""专利禁用语"",
      ""keywords"": [ ""完美"", ""卓越"", ""革命性"", ""绝佳"", ""空前"", ""举世"", ""史无前例"" ],
      ""message"": ""含宣传/评价性用语「{0}」，削弱技术方案的客观性。"",
      ""suggestion"": ""用客观的技术特征描述替代主观评价词。""
    },
    {
      ""id"": ""kw_pat_absolute"",
      ""name"": ""专利禁用-绝对化必然用语"",
      ""type"": ""keyword"",
      ""severity"": ""警告"",
      ""enabled"": true,
      ""category"": ""专利禁用语"",
      ""keywords"": [ ""必然"", ""必定"", ""绝对"", ""确保"", ""百分之百"", ""100%"" ],
      ""message"": ""含绝对化/必然用语「{0}」，易限制保护范围并影响清楚性。"",
      ""suggestion"": ""改为客观表述，避免使用必然/绝对/确保等绝对化措辞。""
    },
    {
      ""id"": ""kw_pat_selflimit"",
      ""name"": ""专利禁用-自我限制用语"",
      ""type"": ""keyword"",
      ""severity"": ""警告"",
      ""enabled"": true,
      ""category"": ""专利禁用语"",
      ""keywords"": [ ""仅仅"", ""只是"", ""仅限于"", ""仅限"", ""仅为"" ],
      ""message"": ""含自我限制/放弃保护范围的用语「{0}」，会不必要地缩窄专利保护。"",
      ""suggestion"": ""除非确有必要，避免使用仅仅/只是/仅限于等缩小保护范围的措辞。""
    },
    {
      ""id"": ""kw_pat_secret"",
      ""name"": ""专利禁用-商业秘密保密用语"",
      ""type"": ""keyword"",
      ""severity"": ""警告"",
      ""enabled"": true,
      ""category"": ""专利禁用语"",
      ""keywords"": [ ""秘密"", ""机密"", ""技术秘密"", ""商业秘密"", ""保密"" ],
      ""message"": ""含商业秘密/保密用语「{0}」，初稿中写入可能导致公开不充分或泄密风险。"",
      ""suggestion"": ""专利以公开换保护，应避免使用秘密/机密/保密等表述；如确指技术特征请改用中性术语。""
    },
    {
      ""id"": ""kw_pat_vague"",
      ""name"": ""专利禁用-不确定性模糊用语"",
      ""type"": ""keyword"",
      ""severity"": ""警告"",
      ""enabled"": true,
      ""category"": ""专利禁用语"",
      ""scope"": ""claims"",
      ""keywords"": [ ""大约"", ""大概"", ""左右"", ""若干"" ],
      ""message"": ""含不确定性/模糊用语「{0}」，影响权利要求技术方案的清楚、完整（说明书允许使用）。"",
      ""suggestion"": ""权利要求中尽量给出确定数值或范围，避免使用大约/大概/左右等模糊表述。""
    }
  ],
  ""exclusions"": []
}";

        /// <summary>校验单条规则是否合法完整。返回空列表表示通过；否则返回问题描述列表。</summary>
        public static List<string> ValidateRule(Rule rule)
        {
            var problems = new List<string>();
            // A null rule returns at once with a single problem, because the checks below
            // dereference it.
            if (rule == null)
            {
                problems.Add("规则对象为空。");
                return problems;
            }
            if (string.IsNullOrWhiteSpace(rule.name))
                problems.Add("规则名称不能为空。");
            // Exact, case-sensitive comparison, so Regex or an empty type fails here. Check itself
            // treats every type other than regex as keyword.
            if (rule.type != "keyword" && rule.type != "regex")
                problems.Add("类型必须为 keyword 或 regex（当前为：" + (rule.type ?? "空") + "）。");
            if (rule.severity != "错误" && rule.severity != "警告" && rule.severity != "提示")
                problems.Add("严重度必须为 错误 / 警告 / 提示 之一（当前为：" + (rule.severity ?? "空") + "）。");
            // Either field counts for a keyword rule, matching Check, which falls back from
            // keywords to pattern; a regex rule needs its pattern.
            bool hasKeywords = rule.keywords != null && rule.keywords.Count > 0;
            bool hasPattern = !string.IsNullOrEmpty(rule.pattern);
            // Example: a keyword rule with only pattern 其它 passes, while a regex rule with
            // keywords but an empty pattern fails.
            if (rule.type == "regex" ? !hasPattern : !hasKeywords && !hasPattern)
                problems.Add("匹配内容不能为空：keyword 类型需填写至少一个匹配词，regex 类型需填写正则模式。");
            if (rule.type == "regex" && hasPattern)
            {
                // Built with the same options-free constructor that Check uses, so a pattern
                // accepted here also compiles there.
                try { new Regex(rule.pattern); }
                catch (ArgumentException ex)
                { problems.Add("正则表达式无法编译：" + ex.Message); }
            }
            return problems;
        }

        // ================== 检查实现 ==================

        /// <summary>
        /// 规则检查入口（IDocumentChecker）——按默认路径加载配置后委托给 Check(parser, config)。
        /// </summary>
        public List<Finding> Check(DocumentParser parser)
        {
            // Reads the file on every call, so Load's merge and possible write happen once per
            // check.
            return Check(parser, Load(DefaultConfigPath()));
        }

        /// <summary>
        /// 对一份文档按一份规则配置（标准或模拟）运行完整的规则检查，返回命中结果。
        /// </summary>
        public List<Finding> Check(DocumentParser parser, RuleConfig config)
        {
            var findings = new List<Finding>();
            // A null config, null rules list or null parser gives an empty result, not an
            // exception.
            if (config == null || config.rules == null || parser == null) return findings;
            // 延迟构建"权利要求命中段落索引"——仅当存在 scope=claims 的规则时才调用一次 ParseClaims()
            HashSet<int> claimParas = null;
            bool HasClaimScope(Rule r) => r != null && r.scope == "claims";

            // Rules run independently. A span matched by two rules, as 最佳 is by kw_buzzword_best
            // and kw_pat_ad_illegal, yields two findings.
            foreach (var rule in config.rules)
            {
                if (rule == null || !rule.enabled) continue;
                // Rules with neither a pattern nor keywords are skipped without notice;
                // ValidateRule reports the same case.
                if (string.IsNullOrEmpty(rule.pattern) && (rule.keywords == null || rule.keywords.Count == 0)) continue;

                // Empty severity falls back to 警告 and empty category to 自定义规则. Any other severity
                // text passes through unchecked.
                string severity = string.IsNullOrEmpty(rule.severity) ? "警告" : rule.severity;
                string category = string.IsNullOrEmpty(rule.category) ? "自定义规则" : rule.category;
                // Only "{0}" in the template is replaced; any other brace stays as written.
                string msgTpl = string.IsNullOrEmpty(rule.message) ? "命中规则「" + (rule.name ?? rule.id ?? "自定义") + "」：{0}" : rule.message;
                string suggestion = rule.suggestion ?? "请检查。";
                bool claimsOnly = HasClaimScope(rule);

                // 段落过滤：claimsOnly 时只用权利要求命中段
                Func<ParsedParagraph, bool> inScope = pp => !claimsOnly || (claimParas != null && claimParas.Contains(pp.Index));
                // ParseClaims runs at most once per Check, on the first claims-scoped rule; later
                // rules reuse the set.
                if (claimsOnly && claimParas == null)
                    claimParas = BuildClaimParas(parser);

                // Any type other than exactly regex, including null, takes the keyword branch.
                if (rule.type == "regex")
                {
                    Regex re;
                    // An invalid pattern skips only this rule.
                    try { re = new Regex(rule.pattern); }
                    catch { continue; } // 忽略无效正则

                    foreach (var pp in parser.Paragraphs)
                    {
                        if (!inScope(pp)) continue;
                        string text = pp.CleanText;
                        if (string.IsNullOrWhiteSpace(text)) continue;
                        // Matches do not overlap. Example: re_conj on 与和于 matches 与和 at 0 with
                        // length 2; scanning resumes at 2, so 和于 at 1 is not reported.
                        foreach (Match m in re.Matches(text))
                        {
                            findings.Add(Make(pp, m.Index, m.Length, category, severity,
                                msgTpl.Replace("{0}", m.Value), suggestion));
                        }
                    }
                }
                else
                {
                    // keyword：按 keywords（优先）或 pattern 作为关键词列表
                    var keys = new List<string>();
                    // Non-empty keywords win and pattern is then ignored. A pattern used as a
                    // keyword is matched literally, not as a regex.
                    if (rule.keywords != null && rule.keywords.Count > 0)
                        keys.AddRange(rule.keywords);
                    else if (!string.IsNullOrEmpty(rule.pattern))
                        keys.Add(rule.pattern);

                    foreach (string kw in keys)
                    {
                        // An empty keyword is skipped; IndexOf of an empty string returns the
                        // start position on every call, so the loop below would never end.
                        if (string.IsNullOrEmpty(kw)) continue;
                        foreach (var pp in parser.Paragraphs)
                        {
                            if (!inScope(pp)) continue;
                            string text = pp.CleanText;
                            if (string.IsNullOrWhiteSpace(text)) continue;
                            // Ordinal, as in IsExcluded, so the hit is exactly kw.Length long.
                            int idx = text.IndexOf(kw, StringComparison.Ordinal);
                            while (idx >= 0)
                            {
                                findings.Add(Make(pp, idx, kw.Length, category, severity,
                                    msgTpl.Replace("{0}", kw), suggestion));
                                // The search resumes after the hit, so hits never overlap: 最佳最佳
                                // gives hits at 0 and 2, and 最最佳 gives one at 1.
                                idx = text.IndexOf(kw, idx + kw.Length, StringComparison.Ordinal);
                            }
                        }
                    }
                }
            }
            // Findings are ordered by rule, then by keyword, then by paragraph.
            return findings;
        }

        /// <summary>构建"权利要求命中段落索引"集合——用于 scope=claims 的规则。复用 DocumentParser.ParseClaims 解析出的起止段落。</summary>
        private static HashSet<int> BuildClaimParas(DocumentParser parser)
        {
            var set = new HashSet<int>();
            try
            {
                // Only each claim's StartParaIndex and EndParaIndex are used; every paragraph
                // between them, inclusive, counts as claims text.
                var claims = parser.ParseClaims();
                foreach (var c in claims)
                {
                    int start = c.StartParaIndex;
                    // A reversed range shrinks to its start paragraph, so each claim covers at
                    // least one paragraph.
                    int end = c.EndParaIndex; if (end < start) end = start;
                    for (int i = start; i <= end; i++) set.Add(i);
                }
            }
            catch { /* 解析失败则回退为空集（不报命中） */ }
            return set;
        }

        private static Finding Make(ParsedParagraph pp, int start, int len,
                                    string cat, string sev, string msg, string sug)
        {
            // Start and Length are offsets into the paragraph's CleanText, which IsExcluded reads
            // back when it tests for overlap.
            return new Finding
            {
                ParagraphIndex = pp.Index,
                Start = start,
                Length = len,
                Category = cat,
                Severity = sev,
                Message = msg,
                Suggestion = sug
            };
        }

        // ================== 例外词过滤 ==================

        /// <summary>
        /// 从规则配置加载 exclusions，过滤掉命中词落在例外范围内的发现项。
        /// </summary>
        public static List<Finding> ApplyExclusions(DocumentParser parser, List<Finding> findings)
        {
            // This overload re-reads RulesConfig.json through Load, which may rewrite the file.
            // Null or empty input returns before any file access.
            if (findings == null || findings.Count == 0) return findings ?? new List<Finding>();
            RuleConfig cfg = Load(DefaultConfigPath());
            return ApplyExclusions(parser, findings, cfg?.exclusions);
        }

        /// <summary>
        /// 过滤例外词：命中词落在某个例外词内部则排除该发现。
        /// </summary>
        public static List<Finding> ApplyExclusions(DocumentParser parser, List<Finding> findings, List<string> exclusions)
        {
            if (findings == null) return new List<Finding>();
            // When there is nothing to filter, the same list instance is returned; otherwise a new
            // list is built.
            if (findings.Count == 0 || exclusions == null || exclusions.Count == 0) return findings;
            var result = new List<Finding>(findings.Count);
            foreach (var f in findings)
            {
                if (!IsExcluded(f, parser, exclusions)) result.Add(f);
            }
            return result;
        }

        private static bool IsExcluded(Finding f, DocumentParser parser, List<string> exclusions)
        {
            // A finding whose paragraph index matches no parsed paragraph is kept.
            ParsedParagraph pp = FindParagraph(parser, f.ParagraphIndex);
            if (pp == null) return false;
            string txt = pp.CleanText;
            if (string.IsNullOrEmpty(txt)) return false;

            int start = f.Start;
            int end = f.Start + f.Length; // 发现项命中范围 [start, end)
            foreach (string ex in exclusions)
            {
                if (string.IsNullOrWhiteSpace(ex)) continue;
                // Exclusions are matched ordinally and case-sensitively, anywhere in the
                // paragraph, and each occurrence is tested.
                int idx = txt.IndexOf(ex, StringComparison.Ordinal);
                // Example: a finding 最佳 at [3,5) against the exclusion 最佳实施例 at [3,8) gives 3<8
                // and 5>3, so it is excluded. Another 最佳 at [10,12) with no exclusion around it
                // stays.
                while (idx >= 0)
                {
                    int exStart = idx;
                    int exEnd = idx + ex.Length; // 例外词范围 [exStart, exEnd)
                    // 与 [start,end) 有交集即视为落在例外范围内
                    if (start < exEnd && end > exStart) return true;
                    idx = txt.IndexOf(ex, idx + ex.Length, StringComparison.Ordinal);
                }
            }
            return false;
        }

        /// <summary>
        /// Linear scan that returns the first paragraph whose Index matches; it runs once per
        /// finding checked.
        /// </summary>
        private static ParsedParagraph FindParagraph(DocumentParser parser, int index)
        {
            foreach (var p in parser.Paragraphs)
                if (p.Index == index) return p;
            return null;
        }
    }
}
