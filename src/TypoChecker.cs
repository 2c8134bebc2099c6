/*
 * Scans the cleaned text of each non-blank paragraph for wording errors, and reports each hit with
 * its character position and length in that text. Check runs four independent passes on every
 * paragraph: doubled characters or two-character words, a fixed typo table, misused adjacent
 * conjunctions, and promotional words. The repeat pass relies on three whitelists; one of them,
 * RepeatCompoundWhite, is generated once from lists of qualifier and head characters.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PatentDocChecker
{
    /// <summary>
    /// 错别字 / 用词不规范检查器。
    ///   - 相邻连续重复字/词（去除叠词白名单）
    ///   - 常见错别字映射表
    ///   - 连接词相邻错用（与和 / 和于 / 于…于）
    ///   - 宣传性 / 评价性用语
    /// </summary>
    public class TypoChecker : IDocumentChecker
    {
        // 叠词白名单（单字）
        private static readonly HashSet<string> SingleRepeatWhite = new HashSet<string>
        {
            "一", "各", "互", "相", "逐", "莫", "唯", "独", "密", "频", "遍", "依", "紧", "齐", "统", "总", "全", "共", "同", "分", "单", "真", "实", "新", "旧"
        };

        // 叠词白名单（多字）
        private static readonly HashSet<string> DoubleRepeatWhite = new HashSet<string>
        {
            "一一对应", "相互", "彼此", "各自", "慢慢", "渐渐", "常常", "往往", "统统", "仅仅", "恰恰", "偏偏", "明明", "暗暗", "默默",
            "多多", "少少", "大大", "小小", "久久", "缓缓", "轻轻", "重重", "种种", "生生", "步步", "处处", "时时", "人人", "个个",
            "代代", "年年", "月月", "日日", "天天", "夜夜", "户户", "家家", "村村", "条条", "块块", "点点", "滴滴", "阵阵", "声声",
            "研究研究", "讨论讨论", "学习学习", "分析分析", "测试测试", "考虑考虑", "检查检查", "比较比较"
        };

        /// <summary>复合词白名单：如「充电电压」「散热热量」「发光光谱」，其中相邻重复字属于正常词汇。</summary>
        private static HashSet<string> BuildCompoundWhite()
        {
            var set = new HashSet<string>();
            string[] qualifiers = { "充", "放", "导", "带", "蓄", "供", "断", "触", "验", "漏", "配", "变", "输", "来", "停", "受", "接", "通", "用", "生", "加", "减", "恒", "低", "高", "强", "弱", "交", "直", "顺", "逆", "外", "内", "主", "备", "市", "网", "母", "分", "合", "调", "耐", "抗", "隔", "散", "吸", "发", "感", "测", "控", "驱" };
            string[] heads = { "压", "流", "容", "阻", "感", "荷", "量", "势", "场", "路", "极", "源", "功", "池", "机", "缆", "网", "子", "桥", "塔", "弧", "晕", "磁", "抗", "耗", "损", "能", "波", "信", "号" };
            // Each entry is qualifier + doubled character + head; for example 充 + 电电 + 压 gives
            // 充电电压. Every qualifier is paired with every head, and the same scheme follows for 热热
            // and 光光.
            foreach (var q in qualifiers) foreach (var h in heads) set.Add(q + "电电" + h);
            string[] heatQualifiers = { "发", "散", "吸", "导", "放", "传", "隔", "蓄", "耐", "受", "抗" };
            string[] heatHead = { "量", "度", "流", "源", "损", "效", "容" };
            foreach (var q in heatQualifiers) foreach (var h in heatHead) set.Add(q + "热热" + h);
            string[] lightQualifiers = { "发", "反", "透", "折", "吸", "散", "导" };
            string[] lightHead = { "谱", "线", "束", "源", "强", "通" };
            foreach (var q in lightQualifiers) foreach (var h in lightHead) set.Add(q + "光光" + h);
            return set;
        }

        /// <summary>
        /// Built once by the static initializer. CheckRepeats searches each paragraph for every
        /// entry.
        /// </summary>
        private static readonly HashSet<string> RepeatCompoundWhite = BuildCompoundWhite();

        // 常见错别字映射
        private static readonly Dictionary<string, string> TypoMap = new Dictionary<string, string>
        {
            { "其它", "其他" },
            { "帐号", "账号" },
            { "权力要求", "权利要求" },
            { "权利要球", "权利要求" },
            { "实拖例", "实施例" },
            { "技术领城", "技术领域" },
            { "联接", "连接" },
            { "急须", "急需" },
            { "予以及", "以及" },
            { "予其", "与其" },
            { "份量", "分量" },
            { "部份", "部分" },
            { "形况", "情况" },
            { "问提", "问题" }
        };

        // 宣传/评价词
        private static readonly string[] Buzzwords = new string[]
        {
            "最佳", "最好", "完美", "极佳", "顶级", "领先", "革命性", "唯一", "首创", "卓越", "神奇", "超级", "高效益", "独一无二", "前所未有"
        };

        public List<Finding> Check(DocumentParser parser)
        {
            var findings = new List<Finding>();
            foreach (var pp in parser.Paragraphs)
            {
                string text = pp.CleanText;
                if (string.IsNullOrWhiteSpace(text)) continue;
                CheckRepeats(text, pp, findings);
                CheckTypoMap(text, pp, findings);
                CheckConjunction(text, pp, findings);
                CheckBuzzwords(text, pp, findings);
            }
            return findings;
        }

        /// <summary>
        /// Covers only the CJK Unified Ideographs block, U+4E00 to U+9FFF, so extension-block
        /// characters and full-width punctuation do not count as Chinese.
        /// </summary>
        private static bool IsCJK(char c) { return c >= 0x4E00 && c <= 0x9FFF; }

        private void CheckRepeats(string t, ParsedParagraph pp, List<Finding> findings)
        {
            // white[i] = true 表示该位置属于叠词白名单词汇（不应按真实重复词计）
            bool[] white = new bool[t.Length];
            // Marks every character covered by a whitelisted compound, so 充电电压 shields its 电电 from
            // the single-character check. Occurrences of each entry are found without overlap.
            foreach (var w in RepeatCompoundWhite)
            {
                int p = t.IndexOf(w);
                while (p >= 0)
                {
                    for (int k = 0; k < w.Length && p + k < white.Length; k++) white[p + k] = true;
                    p = t.IndexOf(w, p + w.Length);
                }
            }

            // 1) 相邻重复词：四字
            for (int i = 0; i + 4 <= t.Length; i++)
            {
                // Only the first character's mark is checked here. A pair followed by itself is
                // reported unless the pair or the doubled pair is whitelisted: 装置装置 gives a
                // warning over 装置, while 研究研究 passes.
                if (white[i]) continue;
                string w = t.Substring(i, 2);
                if (t.Substring(i + 2, 2) == w && IsCJK(w[0]) && IsCJK(w[1]) && !DoubleRepeatWhite.Contains(w) && !DoubleRepeatWhite.Contains(w + w))
                {
                    findings.Add(Make(pp, i, 2, "用词规范", "警告",
                        $"检测到相邻重复词「{w}{w}」", "请确认是否多写了一个词，或应为其他表述。"));
                }
            }
            // 2) 相邻重复字
            for (int i = 0; i + 1 < t.Length; i++)
            {
                // A pair is skipped if either character is marked. Overlapping runs report every
                // position: 的的的 gives two errors, at 0 and 1.
                if (white[i] || white[i + 1]) continue;
                char c = t[i];
                if (c != t[i + 1]) continue;
                if (!IsCJK(c)) continue;
                if (SingleRepeatWhite.Contains(c.ToString())) continue;
                if (DoubleRepeatWhite.Contains(new string(c, 2))) continue;
                findings.Add(Make(pp, i, 1, "用词规范", "错误",
                    $"检测到相邻重复字「{c}{c}」", "请确认是否多写了一个字。"));
            }
        }

        private void CheckTypoMap(string t, ParsedParagraph pp, List<Finding> findings)
        {
            foreach (var kv in TypoMap)
            {
                // Every non-overlapping occurrence of each key is reported, with the key's length
                // as the span.
                int idx = t.IndexOf(kv.Key);
                while (idx >= 0)
                {
                    findings.Add(Make(pp, idx, kv.Key.Length, "用词规范", "警告",
                        $"疑似错别字「{kv.Key}」，建议改为「{kv.Value}」", "请核对用词。"));
                    idx = t.IndexOf(kv.Key, idx + kv.Key.Length);
                }
            }
        }

        private void CheckConjunction(string t, ParsedParagraph pp, List<Finding> findings)
        {
            // 与和 / 和于 / 于…于
            foreach (Match m in Regex.Matches(t, "与和|和于|与于"))
            {
                findings.Add(Make(pp, m.Index, m.Length, "用词规范", "警告",
                    $"连接词相邻错用「{m.Value}」", "并列/介词连用不当，请检查连接词。"));
            }
            // .{0,8} is greedy, so the match runs to the farthest 于 within eight characters.
            // Example: 「设置于支架上并固定于底座」 yields 「于支架上并固定于」, starting at 2 with length 8. Matches do
            // not overlap.
            foreach (Match m in Regex.Matches(t, "于.{0,8}于"))
            {
                findings.Add(Make(pp, m.Index, m.Length, "用词规范", "警告",
                    $"检测到「于…于」结构，可能存在冗余或错用：{m.Value}", "请检查「于」是否多写或应改为其他介词。"));
            }
        }

        private void CheckBuzzwords(string t, ParsedParagraph pp, List<Finding> findings)
        {
            foreach (var w in Buzzwords)
            {
                // Each occurrence is reported separately. A body paragraph containing 最佳 may also
                // get one hint from StructureChecker's body-wording check.
                int idx = t.IndexOf(w);
                while (idx >= 0)
                {
                    findings.Add(Make(pp, idx, w.Length, "用词规范", "警告",
                        $"含宣传/评价性用语「{w}」", "专利文本应避免商业宣传或效果评价性用语。"));
                    idx = t.IndexOf(w, idx + w.Length);
                }
            }
        }

        private static Finding Make(ParsedParagraph pp, int start, int len, string cat, string sev, string msg, string sug)
        {
            return new Finding
            {
                ParagraphIndex = pp.Index, Start = start, Length = len,
                Category = cat, Severity = sev, Message = msg, Suggestion = sug
            };
        }
    }
}
