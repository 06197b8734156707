using System.Collections.Generic;
using System.Linq;
using Aspose.Words;

/// <summary>
/// Splits each paragraph that spans several pages into one paragraph per page, so that the
/// owning PageIndexer can give every node a single page. Run page numbers come from the layout
/// taken before the split; the pieces, which the layout has not seen, get their pages set.
/// </summary>
internal sealed class PageSplitVisitor : DocumentVisitor
{
    private readonly PageIndexer owner;

    public PageSplitVisitor(PageIndexer owner)
    {
        this.owner = owner;
    }

    public override VisitorAction VisitParagraphStart(Paragraph paragraph)
    {
        int startPage = owner.GetStartPage(paragraph);
        int endPage = owner.GetEndPage(paragraph);
        if (startPage == endPage)
        {
            return VisitorAction.Continue;
        }

        // Work back from the last page: each pass moves the runs that start on that page into a
        // copy placed right after the paragraph, so the runs left form a prefix of the original.
        List<Run> runs = paragraph.Runs.Cast<Run>().ToList();
        for (int page = endPage; page > startPage; page--)
        {
            Paragraph piece = (Paragraph)paragraph.Clone(true);
            List<Run> pieceRuns = piece.Runs.Cast<Run>().ToList();
            bool hasRuns = false;
            for (int i = 0; i < pieceRuns.Count; i++)
            {
                if (owner.GetStartPage(runs[i]) == page)
                {
                    owner.SetPageRange(pieceRuns[i], page, owner.GetEndPage(runs[i]));
                    paragraph.RemoveChild(runs[i]);
                    hasRuns = true;
                }
                else
                {
                    piece.RemoveChild(pieceRuns[i]);
                }
            }

            if (hasRuns)
            {
                paragraph.ParentNode.InsertAfter(piece, paragraph);
                owner.SetPageRange(piece, page, page);
            }
        }

        owner.SetPageRange(paragraph, 0, startPage);
        return VisitorAction.Continue;
    }
}
