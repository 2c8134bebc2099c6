/*
 * Carries one reported problem from a checker to the ribbon, which turns its severity, category,
 * message and suggestion into a Word comment.
 */
namespace PatentDocChecker
{
    /// <summary>检查发现的一处问题：位置为段落序号（从 1 开始）及该段 CleanText 内的偏移。</summary>
    public class Finding
    {
        public int ParagraphIndex { get; set; }
        public int Start { get; set; }
        public int Length { get; set; }
        public string Category { get; set; }
        public string Severity { get; set; }
        public string Message { get; set; }
        public string Suggestion { get; set; }
    }
}
