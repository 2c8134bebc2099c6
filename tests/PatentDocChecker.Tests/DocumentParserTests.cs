/*
 * Checks how DocumentParser splits a Word document into paragraphs and claims. Paragraph indexes
 * start at 1 and blank paragraphs are kept. NormText strips half- and full-width spaces. Offsets
 * into CleanText line up with the Word range. Claims are collected only after the claims heading
 * and until the next section, in each numbering style. The document type follows how the text
 * refers to itself.
 */
using PatentDocChecker;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace PatentDocChecker.Tests
{
    public class DocumentParserTests
    {
        private static DocumentParser Parse(string text) => new DocumentParser(new Word.Document(text));

        [Fact]
        public void ParagraphsKeepBlankOnesAndMapOffsetsOntoTheRange()
        {
            var doc = new Word.Document("技 术　领 域\n\n本发明涉及夹具。");
            var p = new DocumentParser(doc);
            Assert.Equal(3, p.Paragraphs.Count);
            Assert.Equal(new[] { 1, 2, 3 }, p.Paragraphs.ConvertAll(x => x.Index));
            Assert.Equal("", p.Paragraphs[1].CleanText);
            Assert.Equal("技术领域", p.Paragraphs[0].NormText);
            Assert.True(DocumentParser.IsMajorSection(p.Paragraphs[0].NormText));
            var third = p.Paragraphs[2];
            int at = third.CleanText.IndexOf("夹具");
            // Adding a CleanText offset to the paragraph's range start reaches the same characters
            // in Word, which is what lets a finding's Start address the document.
            Assert.Equal("夹具", doc.Range(third.Paragraph.Range.Start + at, third.Paragraph.Range.Start + at + 2).Text);
        }

        [Fact]
        public void ClaimsSplitOverParagraphsInEachNumberStyle()
        {
            // Claim 1 is spread over two paragraphs and is joined without a separator. The styles
            // 「1．」 with a space, 「2.」 and 「3、」 are all accepted. 「4.」 after 说明书 is not a claim.
            var p = Parse("权利要求书\n1． 一种夹具，其特征在于，包括：\n底座。\n2.根据权利要求1所述的夹具，还包括支架。\n3、根据权利要求1所述的夹具。\n说明书\n4. 不是权项");
            var claims = p.ParseClaims();
            Assert.Equal(new[] { 1, 2, 3 }, claims.ConvertAll(c => c.Number));
            Assert.Equal("一种夹具，其特征在于，包括：底座。", claims[0].Text);
            Assert.Equal(2, claims[0].StartParaIndex);
            Assert.Equal(3, claims[0].EndParaIndex);
            // The body starts after the three characters of 「1． 」.
            Assert.Equal(3, claims[0].BodyStartOffset);
            Assert.StartsWith("根据权利要求1", claims[1].Text);
            Assert.Equal("根据权利要求1所述的夹具。", claims[2].Text);
        }

        [Fact]
        public void NoClaimsHeadingGivesNoClaims()
        {
            // Without a claims heading, numbered lines are not taken as claims.
            Assert.Empty(Parse("说明书\n1. 一种夹具。").ParseClaims());
        }

        [Fact]
        public void DocTypeFollowsHowTheDocumentCallsItself()
        {
            Assert.Equal("实用新型", Parse("实用新型内容\n本实用新型提供一种夹具。").DocType);
            Assert.Equal("发明", Parse("发明内容\n本发明提供一种夹具。").DocType);
        }
    }
}
