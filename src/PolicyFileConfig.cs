/*
 * Holds a JSON-backed list of policy document titles and title suffixes, plus an on/off switch and
 * a severity label. DefaultInstance supplies the built-in lists of fourteen titles and seven
 * suffixes; they are written out as the starting file and returned whenever the file is missing or
 * cannot be read.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace PatentDocChecker
{
    [DataContract]
    public class PolicyFileConfig
    {
        /// <summary>
        /// These initializers apply only to new instances; the serializer skips them on load. So a
        /// file lacking enabled loads as false, and one lacking a list loads that list as null.
        /// </summary>
        [DataMember] public bool enabled = true;
        [DataMember] public string severity = "警告";
        [DataMember] public List<string> exactWords = new List<string>();
        [DataMember] public List<string> suffixes = new List<string>();

        public static string DefaultConfigPath() => UserConfigHelper.UserPath("PolicyFiles.json");

        /// <summary>
        /// path only decides whether to write. The default JSON goes to
        /// UserConfigHelper.EnsureDefault under the fixed name PolicyFiles.json, and any failure is
        /// ignored.
        /// </summary>
        public static void EnsureDefaultConfig(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        new DataContractJsonSerializer(typeof(PolicyFileConfig)).WriteObject(ms, DefaultInstance());
                        UserConfigHelper.EnsureDefault("PolicyFiles.json", Encoding.UTF8.GetString(ms.ToArray()));
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Never throws: a missing file, a parse error or a null result all give DefaultInstance,
        /// so a broken file behaves like the defaults.
        /// </summary>
        public static PolicyFileConfig Load(string path)
        {
            if (!File.Exists(path))
            {
                return DefaultInstance();
            }
            try
            {
                DataContractJsonSerializer ser =
                    new DataContractJsonSerializer(typeof(PolicyFileConfig));
                using (FileStream fs = File.OpenRead(path))
                {
                    PolicyFileConfig cfg = (PolicyFileConfig)ser.ReadObject(fs);
                    return cfg ?? DefaultInstance();
                }
            }
            catch
            {
                return DefaultInstance();
            }
        }

        public static PolicyFileConfig DefaultInstance()
        {
            return new PolicyFileConfig
            {
                exactWords = new List<string>
                {
                    "十四五规划",
                    "第十四个五年规划",
                    "十五五规划",
                    "第十五个五年规划",
                    "十三五规划",
                    "国家中长期科学和技术发展规划纲要",
                    "国家创新驱动发展战略纲要",
                    "知识产权强国建设纲要",
                    "国家知识产权战略纲要",
                    "中国制造2025",
                    "关于强化知识产权保护的意见",
                    "关于新形势下加快知识产权强国建设的若干意见",
                    "关于深化体制机制改革加快实施创新驱动发展战略的若干意见",
                    "中国知识产权白皮书"
                },
                suffixes = new List<string>
                {
                    "规划",
                    "纲要",
                    "意见",
                    "决定",
                    "白皮书",
                    "路线图",
                    "行动方案"
                }
            };
        }
    }
}
