using Word = Microsoft.Office.Interop.Word;

namespace PatentDocChecker
{
    /// <summary>解析后的段落：Index 从 1 开始，等于其在列表中的位置 + 1。</summary>
    public class ParsedParagraph
    {
        public int Index { get; set; }
        public Word.Paragraph Paragraph { get; set; }
        /// <summary>段落文本去掉结尾段落标记，偏移与段落 Range 一一对应。</summary>
        public string CleanText { get; set; }
        /// <summary>CleanText 去掉全部空白（含全角空格），用于比较标题。</summary>
        public string NormText { get; set; }
    }
}
