/*
 * Answers which document body nodes fall on given pages, using page numbers from an Aspose.Words
 * LayoutCollector that per-node overrides can replace. Index first splits the runs of paragraphs
 * that cross a page break at their spaces, then rebuilds the layout so the collector sees the new
 * runs, and then walks the document with PageSplitVisitor. GetNodesInPages builds a page-to-nodes
 * map on first use and caches it until the layout is reset, so edits made after that call are not
 * reflected until Index runs again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aspose.Words;
using Aspose.Words.Layout;

/// <summary>
/// 记录文档节点所在的起止页码，并按页码范围检索节点。
/// </summary>
public sealed class PageIndexer
{
    private readonly LayoutCollector collector;
    /// <summary>
    /// Null until BuildPageMap runs; ResetLayout sets it back to null so the next query rebuilds
    /// it.
    /// </summary>
    private IDictionary<int, IList<Node>> nodesByPage;
    /// <summary>
    /// Page numbers set through SetPageRange; when present they take precedence over the
    /// collector's value for that node.
    /// </summary>
    private readonly IDictionary<Node, int> startPageOverrides = new Dictionary<Node, int>();
    private readonly IDictionary<Node, int> endPageOverrides = new Dictionary<Node, int>();

    public PageIndexer(LayoutCollector collector)
    {
        this.collector = collector;
    }

    public Document GetDocument()
    {
        return collector.Document;
    }

    public int GetStartPage(Node node)
    {
        if (!startPageOverrides.ContainsKey(node))
        {
            return collector.GetStartPageIndex(node);
        }
        return startPageOverrides[node];
    }

    public int GetEndPage(Node node)
    {
        if (!endPageOverrides.ContainsKey(node))
        {
            return collector.GetEndPageIndex(node);
        }
        return endPageOverrides[node];
    }

    /// <summary>
    /// Counts both end pages: a node on pages 2 to 4 spans 4 - 2 + 1 = 3.
    /// </summary>
    public int GetPageSpan(Node node)
    {
        return GetEndPage(node) - GetStartPage(node) + 1;
    }

    public IList<Node> GetNodesInPages(int startPage, int endPage, NodeType nodeType)
    {
        // Both bounds must lie within 1..PageCount, and endPage may not precede startPage;
        // otherwise an InvalidOperationException is thrown before any map is built.
        if (startPage < 1 || startPage > GetDocument().PageCount)
        {
            throw new InvalidOperationException(StringResources.Lookup(2038937493));
        }
        if (endPage < 1 || endPage > GetDocument().PageCount || endPage < startPage)
        {
            throw new InvalidOperationException(StringResources.Lookup(2038937523));
        }

        BuildPageMap();

        IList<Node> result = new List<Node>();
        for (int page = startPage; page <= endPage; page++)
        {
            if (!nodesByPage.ContainsKey(page))
            {
                continue;
            }
            // A node spanning several pages is listed under each of them, so the Contains check
            // keeps only its first occurrence. Nodes without a parent, such as the Document root,
            // are left out.
            foreach (Node node in nodesByPage[page])
            {
                if (node.ParentNode != null
                    && (nodeType == NodeType.Any || node.NodeType == nodeType)
                    && !result.Contains(node))
                {
                    result.Add(node);
                }
            }
        }
        return result;
    }

    public void Index()
    {
        foreach (Paragraph paragraph in GetDocument().GetChildNodes(NodeType.Paragraph, true))
        {
            if (GetStartPage(paragraph) != GetEndPage(paragraph))
            {
                SplitRuns(paragraph);
            }
        }

        // Splitting changed the runs, so the layout is recomputed before the visitor reads page
        // numbers. Overrides recorded after this point are kept until the next reset.
        ResetLayout();
        GetDocument().Accept(new PageSplitVisitor(this));
    }

    internal void SetPageRange(Node node, int startPage, int endPage)
    {
        // A non-positive value leaves the existing override, or the collector's value, in place
        // for that end.
        if (startPage > 0)
        {
            startPageOverrides[node] = startPage;
        }
        if (endPage > 0)
        {
            endPageOverrides[node] = endPage;
        }
    }

    private bool IsHeaderFooter(Node node)
    {
        return node.NodeType == NodeType.HeaderFooter || node.GetAncestor(NodeType.HeaderFooter) != null;
    }

    private void BuildPageMap()
    {
        if (nodesByPage != null)
        {
            return;
        }

        nodesByPage = new Dictionary<int, IList<Node>>();
        foreach (Node node in GetDocument().GetChildNodes(NodeType.Any, true))
        {
            // Header and footer content is left out of the map.
            if (IsHeaderFooter(node))
            {
                continue;
            }

            int startPage = GetStartPage(node);
            int endPage = GetEndPage(node);
            // For example, a node from page 2 to page 3 is added to the lists of both page 2 and
            // page 3.
            for (int page = startPage; page <= endPage; page++)
            {
                if (!nodesByPage.ContainsKey(page))
                {
                    nodesByPage.Add(page, new List<Node>());
                }
                nodesByPage[page].Add(node);
            }
        }
    }

    private void SplitRuns(Paragraph paragraph)
    {
        foreach (Run run in paragraph.Runs)
        {
            if (GetStartPage(run) != GetEndPage(run))
            {
                SplitRunBySpaces(run);
            }
        }
    }

    private void SplitRunBySpaces(Run run)
    {
        // Words are taken last to first, and each split shortens run.Text, so the computed
        // position is the space before the current last word. For "aa bb cc" (length 8), cc gives
        // 8-2-1=5, leaving "aa bb" and tail " cc". Then bb gives 5-2-1=2, leaving "aa". Finally aa
        // gives -1, so there is no split. A head shorter than 2 characters is never split off.
        foreach (string word in run.Text.Split(new char[] { ' ' }).Reverse())
        {
            if (run.Text.Length - word.Length - 1 > 1)
            {
                SplitRun(run, run.Text.Length - word.Length - 1);
            }
        }
    }

    private void SplitRun(Run run, int position)
    {
        // The deep clone keeps the run's formatting. The tail starts at position, so it begins
        // with the separating space, and it is inserted right after the shortened run.
        Run tail = (Run)run.Clone(true);
        tail.Text = run.Text.Substring(position);
        run.Text = run.Text.Substring(0, position);
        run.ParentNode.InsertAfter(tail, run);
    }

    private void ResetLayout()
    {
        // Clears the cached page data and the overrides, because both describe the layout as it
        // was before the change.
        collector.Clear();
        nodesByPage = null;
        GetDocument().UpdatePageLayout();
        startPageOverrides.Clear();
        endPageOverrides.Clear();
    }
}
