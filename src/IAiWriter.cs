/*
 * Declares the one call that transforms text by a named AI skill.
 */
namespace PatentDocChecker
{
    /// <summary>AI 撰写：按技能名称（mode）处理文本，失败时返回 null。</summary>
    public interface IAiWriter
    {
        string Assist(string mode, string text);
    }
}
