using System.Collections.Generic;
using System.Linq;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace PatentDocChecker.Tests
{
    /// <summary>The rules the document check rests on, through each checker's Check.</summary>
    public class CheckerTests
    {
        private static List<Finding> Check(IDocumentChecker checker, string text)
        {
            AddIn.ResetConfig();
            return checker.Check(new DocumentParser(new Word.Document(text)));
        }

        private static List<string> Messages(IDocumentChecker checker, string text) => Check(checker, text).Select(f => f.Message).ToList();

        [Fact]
        public void ClaimNumberStylesThatDifferGiveAHint()
        {
            Assert.Contains(Messages(new ClaimChecker(), "权利要求书\n1. 一种夹具，其特征在于，包括底座。\n2、根据权利要求1所述的夹具，其特征在于，所述底座为圆形。"),
                m => m.StartsWith("权项编号书写格式不统一"));
        }

        [Fact]
        public void AnEmptyFigureDescriptionDoesNotTakeTheNextSectionsFigures()
        {
            Assert.Empty(Check(new FigureRefChecker(), "附图说明\n具体实施方式\n如图1所示。\n说明书附图\n图1\n图2"));
        }
    }
}
