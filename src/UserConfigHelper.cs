/*
 * Builds config file paths in a PatentDocChecker folder under the roaming ApplicationData
 * directory and seeds missing files there. EnsureDefault copies a same-named file from beside the
 * executing assembly, or else writes the given default JSON. MigrateIfMissing only copies. All I/O
 * errors are swallowed, so callers must expect the file may still be missing.
 */
using System;
using System.IO;

namespace PatentDocChecker
{
    /// <summary>
    /// 用户配置路径工具：Add-in 自身有写权限，配置统一放 %APPDATA%\PatentDocChecker；
    /// 首次使用时若用户配置缺失，则把原 DLL 旁的配置（若存在）复制过来作为初始值。
    /// </summary>
    public static class UserConfigHelper
    {
        /// <summary>用户配置目录（不存在则创建）。</summary>
        public static string AppDataDir()
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PatentDocChecker");
            // A failed directory creation is ignored and the path is still returned.
            try { if (!Directory.Exists(dir)) Directory.CreateDirectory(dir); } catch { }
            return dir;
        }

        /// <summary>用户配置文件完整路径。</summary>
        public static string UserPath(string fileName)
        {
            return Path.Combine(AppDataDir(), fileName);
        }

        /// <summary>确保用户配置存在：缺失时从原 DLL 旁迁移（有则复制），否则写入默认 JSON。</summary>
        public static void EnsureDefault(string fileName, string defaultJson)
        {
            string user = UserPath(fileName);
            // An existing user file is never overwritten.
            if (File.Exists(user)) return;
            try
            {
                string old = OldDllAdjacentPath(fileName);
                if (!string.IsNullOrEmpty(old) && File.Exists(old))
                {
                    // overwrite is false, so a file created meanwhile makes Copy throw, and the
                    // catch then falls through to the default write.
                    File.Copy(old, user, false);
                    return;
                }
            }
            catch { }
            // Written as UTF-8 without a byte order mark; a null default writes {}.
            try { File.WriteAllText(user, defaultJson ?? "{}", new System.Text.UTF8Encoding(false)); } catch { }
        }

        /// <summary>仅当用户配置缺失且原 DLL 旁有旧配置时，复制过来；不写默认。</summary>
        public static void MigrateIfMissing(string fileName)
        {
            string user = UserPath(fileName);
            if (File.Exists(user)) return;
            try
            {
                string old = OldDllAdjacentPath(fileName);
                if (!string.IsNullOrEmpty(old) && File.Exists(old)) File.Copy(old, user, false);
            }
            catch { }
        }

        private static string OldDllAdjacentPath(string fileName)
        {
            try
            {
                // Any failure to resolve the assembly folder returns null, and callers then skip
                // the copy.
                string dir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                return Path.Combine(dir, fileName);
            }
            catch { return null; }
        }
    }
}
