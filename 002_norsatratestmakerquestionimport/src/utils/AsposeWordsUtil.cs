/*
 * Copies part of an Aspose document by node position: ExtractContent clones the paragraphs between
 * two inline nodes and trims the edge ones, GenerateDocument puts such clones into another
 * document's body, and CheckIfShapeInBetweenNodes looks for shapes in the exclusive copy. Trimming
 * happens only on clones; the source nodes are left unchanged.
 */
using System.Collections;
using Aspose.Words;

namespace norsatra.testmaker.question.import.utils
{
    /// <summary>
    /// 按两个行内节点（如书签的起止）提取段落，并生成新文档
    /// </summary>
    public class AsposeWordsUtil
    {
        /// <summary>
        /// 从 startNode 所在段落到 endNode 所在段落的段落副本；首段去掉 startNode 之前的内容，末段去掉 endNode
        /// 之后的内容，isInclusive 为 false 时两个节点本身也去掉。
        /// </summary>
        public static ArrayList ExtractContent(Node startNode, Node endNode, bool isInclusive)
        {
            ArrayList nodes = new ArrayList();
            CompositeNode startParagraph = startNode.ParentNode;
            CompositeNode endParagraph = endNode.ParentNode;
            // Example, exclusive: start at child 2 gives startIndex 3, removing children 0 to 2
            // with the start node; end at child 4 gives endIndex 4, keeping 0 to 3.
            int startIndex = startParagraph.IndexOf(startNode) + (isInclusive ? 0 : 1);
            int endIndex = endParagraph.IndexOf(endNode) + (isInclusive ? 1 : 0);
            for (Node node = startParagraph; node != null; node = node.NextSibling)
            {
                CompositeNode paragraph = (CompositeNode)node.Clone(true);
                // The end is trimmed before the start so that, when both nodes share one
                // paragraph, removing from the back leaves the start index valid.
                if (node == endParagraph)
                {
                    while (paragraph.ChildNodes.Count > endIndex)
                    {
                        paragraph.LastChild.Remove();
                    }
                }
                if (node == startParagraph)
                {
                    for (int i = 0; i < startIndex; i++)
                    {
                        paragraph.FirstChild.Remove();
                    }
                }
                nodes.Add(paragraph);
                if (node == endParagraph)
                {
                    break;
                }
            }
            return nodes;
        }

        /// <summary>
        /// 以 dstDoc（空白文档）为模板，正文换成 nodes
        /// </summary>
        public static Document GenerateDocument(Document srcDoc, Document dstDoc, ArrayList nodes)
        {
            // Only the first section's body is replaced; other sections, headers and styles of
            // dstDoc remain.
            dstDoc.FirstSection.Body.RemoveAllChildren();
            foreach (Node node in nodes)
            {
                dstDoc.FirstSection.Body.AppendChild(node);
            }
            return dstDoc;
        }

        /// <summary>
        /// 两个节点之间是否有图片
        /// </summary>
        public static bool CheckIfShapeInBetweenNodes(Node startNode, Node endNode)
        {
            foreach (CompositeNode paragraph in ExtractContent(startNode, endNode, false))
            {
                if (paragraph.GetChildNodes(NodeType.Shape, true).Count > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
