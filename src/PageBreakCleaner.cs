using Aspose.Words;
using System.Linq;

internal sealed class PageBreakCleaner
{
    /// <summary>
    /// Removes section breaks from the first non-empty run of the last body of a section
    /// </summary>
    public static void CleanSection(Aspose.Words.Section section)
    {
        if (section.ChildNodes.Count == 0)
            return;

        var lastBody = section.ChildNodes.OfType<Aspose.Words.Body>() .LastOrDefault();
        var lastRun = lastBody?.GetChildNodes(Aspose.Words.NodeType.Run, true).OfType<Aspose.Words.Run>().FirstOrDefault(run => !string.IsNullOrWhiteSpace(run.Text));
        if (lastRun != null)
            CleanRun(lastRun);
    }

    /// <summary>
    /// Removes the first run of a paragraph if it contains only a section break
    /// </summary>
    public void CleanParagraph(Aspose.Words.Paragraph para)
    {
        var firstRun = (Aspose.Words.Run)para.FirstChild;

        if (firstRun?.Text == StringResources.Lookup(2038938353))
            para.RemoveChild(firstRun);
    }

    /// <summary>
    /// Removes sectionbreaks from the end of a paragraph
    /// </summary>
    private void CleanParagraphEnd(Aspose.Words.Paragraph para)
    {
        // the last run contains section breaks
        if (para.ChildNodes.Count == 0)
            return;
        var lastNode = para.ChildNodes[para.ChildNodes.Count - 1];
        if (lastNode.NodeType != Aspose.Words.NodeType.Run)
            return;

        CleanRun((Aspose.Words.Run)lastNode);
    }

    private static void CleanRun(Aspose.Words.Run lastRun)
    {
        var para = lastRun.ParentParagraph;
        if (lastRun.Text == StringResources.Lookup(2038938353))
        {
            para.RemoveChild(lastRun);
        }
        else if (lastRun.Text.EndsWith(StringResources.Lookup(2038938353)))
        {
            lastRun.Text = lastRun.Text.TrimEnd(new[] { '\f' });
        }

        // remove empty paragraphs
        if (para.ChildNodes.Count == 0)
        {
            para.ParentNode.RemoveChild(para);
        }
    }
}
