/*
 * Holds one numbered claim: its number, body text, the paragraph span it covers and where its body
 * starts.
 */
namespace PatentDocChecker
{
    /// <summary>一项权利要求：Text 不含开头的编号及其后的分隔符。</summary>
    public class ClaimEntry
    {
        public int Number { get; set; }
        public string Text { get; set; }
        public int StartParaIndex { get; set; }
        public int EndParaIndex { get; set; }
        /// <summary>Text 在首段 CleanText 中的起始偏移。</summary>
        public int BodyStartOffset { get; set; }
    }
}
