/*
 * Stand-in for the paid Aspose.Words library, which is not part of this build. Only the members
 * the program calls are here: data members are plain properties, and whatever would do
 * Aspose's own work (layout, editing the document tree, walking it) throws NotSupportedException.
 */
using System.Collections;
using System.Collections.Generic;

namespace Aspose.Words
{
    public enum LoadFormat
    {
        Auto,
        MsWorks,
        Doc,
        Dot,
        DocPreWord60,
        Docx,
        Docm,
        Dotx,
        Dotm,
        FlatOpc,
        FlatOpcMacroEnabled,
        FlatOpcTemplate,
        FlatOpcTemplateMacroEnabled,
        Rtf,
        WordML,
        Html,
        Mhtml,
        Mobi,
        Chm
    }

    public enum SaveFormat
    {
        Unknown,
        Doc,
        Dot,
        Docx,
        Docm,
        Dotx,
        Dotm,
        FlatOpc,
        FlatOpcMacroEnabled,
        FlatOpcTemplate,
        FlatOpcTemplateMacroEnabled,
        Rtf,
        WordML,
        Pdf,
        Xps,
        XamlFixed,
        Svg,
        HtmlFixed,
        OpenXps,
        Ps,
        Pcl,
        Html,
        Mhtml
    }

    public enum NodeType
    {
        Any,
        Paragraph,
        Run,
        HeaderFooter
    }

    public enum VisitorAction
    {
        Continue
    }

    public abstract class Node
    {
        public NodeType NodeType { get; }

        public CompositeNode ParentNode { get; }

        public CompositeNode GetAncestor(NodeType type)
        {
            throw StandIn.NotInBuild();
        }

        public Node Clone(bool deep)
        {
            throw StandIn.NotInBuild();
        }
    }

    public abstract class CompositeNode : Node
    {
        /// <summary>
        /// ChildNodes is always an empty collection here, because nothing adds to it, and
        /// FirstChild stays null; in Aspose.Words both reflect the node's actual children.
        /// </summary>
        public NodeCollection ChildNodes { get; } = new NodeCollection();

        public Node FirstChild { get; }

        public NodeCollection GetChildNodes(NodeType type, bool deep)
        {
            throw StandIn.NotInBuild();
        }

        public Node RemoveChild(Node child)
        {
            throw StandIn.NotInBuild();
        }

        public Node InsertAfter(Node newChild, Node refChild)
        {
            throw StandIn.NotInBuild();
        }
    }

    public class NodeCollection : IEnumerable<Node>
    {
        private readonly List<Node> nodes = new List<Node>();

        public int Count
        {
            get { return nodes.Count; }
        }

        public Node this[int index]
        {
            get { return nodes[index]; }
        }

        public IEnumerator<Node> GetEnumerator()
        {
            return nodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class RunCollection : NodeCollection
    {
    }

    public class Document : CompositeNode
    {
        public int PageCount
        {
            get { throw StandIn.NotInBuild(); }
        }

        public void Accept(DocumentVisitor visitor)
        {
            throw StandIn.NotInBuild();
        }

        public void UpdatePageLayout()
        {
            throw StandIn.NotInBuild();
        }
    }

    public class Section : CompositeNode
    {
    }

    public class Body : CompositeNode
    {
    }

    public class Paragraph : CompositeNode
    {
        /// <summary>
        /// Runs is always empty here, unlike Aspose.Words, where it holds the paragraph's runs.
        /// </summary>
        public RunCollection Runs { get; } = new RunCollection();
    }

    public class Run : Node
    {
        public string Text { get; set; }

        public Paragraph ParentParagraph { get; }
    }

    public abstract class DocumentVisitor
    {
        public virtual VisitorAction VisitParagraphStart(Paragraph paragraph)
        {
            return VisitorAction.Continue;
        }
    }
}

namespace Aspose.Words.Layout
{
    /// <summary>
    /// This stub has only the default constructor, while Aspose.Words builds a LayoutCollector from
    /// the Document it measures.
    /// </summary>
    public class LayoutCollector
    {
        public Document Document { get; }

        public int GetStartPageIndex(Node node)
        {
            throw StandIn.NotInBuild();
        }

        public int GetEndPageIndex(Node node)
        {
            throw StandIn.NotInBuild();
        }

        public void Clear()
        {
            throw StandIn.NotInBuild();
        }
    }
}
