/*
 * Common shape of every checker the ribbon runs on one parsed document.
 */
using System.Collections.Generic;

namespace PatentDocChecker
{
    /// <summary>文档检查器：对解析后的文档逐项检查，返回发现的问题。</summary>
    public interface IDocumentChecker
    {
        List<Finding> Check(DocumentParser parser);
    }
}
