/*
 * Resolves the PDF page size and orientation names in a ConversionDetail into page dimensions.
 * Names are matched against fixed lists without regard to case, and blank names resolve to
 * defaults. GetPageDimensions uses the resolved names to pick portrait dimensions and decide
 * whether to swap them.
 */
using System;
using System.Linq;
using ObroTra.BaseTools.Rules.Actions;

public static class PageLayoutRules
{
    public static readonly string[] PageSizeNames = { StringResources.Lookup(2038926891), StringResources.Lookup(2038909857), StringResources.Lookup(2038926880), StringResources.Lookup(2038926937), StringResources.Lookup(2038926922) };
    public static readonly string[] OrientationNames = { StringResources.Lookup(2038909910), StringResources.Lookup(2038926974), StringResources.Lookup(2038895574) };
    /// <summary>
    /// Returns the canonical spelling from PageSizeNames for a trimmed match that ignores case, the
    /// default name for blank input, and null when nothing matches.
    /// </summary>
    public static string GetPageSizeName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return StringResources.Lookup(2038909857);
        }

        return PageSizeNames.FirstOrDefault(candidate => string.Equals(name.Trim(), candidate, StringComparison.OrdinalIgnoreCase));
    }
    /// <summary>
    /// Works like GetPageSizeName over OrientationNames: blank input gives the default name, and an
    /// unmatched name gives null.
    /// </summary>
    public static string GetOrientationName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return StringResources.Lookup(2038909910);
        }

        return OrientationNames.FirstOrDefault(candidate => string.Equals(name.Trim(), candidate, StringComparison.OrdinalIgnoreCase));
    }
    /// <summary>
    /// A null detail resolves both names to their defaults, so it counts as the default layout.
    /// </summary>
    public static bool IsDefaultLayout(ConversionDetail detail)
    {
        return GetPageSizeName(detail?.PdfPageSize) == StringResources.Lookup(2038909857)
            && GetOrientationName(detail?.PdfOrientation) == StringResources.Lookup(2038909910);
    }
    /// <summary>
    /// Every size branch yields portrait dimensions, with width below height. The default name and
    /// unmatched names both fall through to the last branch.
    /// </summary>
    public static void GetPageDimensions(ConversionDetail detail, double contentWidth, double contentHeight, out double pageWidth, out double pageHeight)
    {
        double width;
        double height;
        string pageSize = GetPageSizeName(detail?.PdfPageSize);
        if (pageSize == StringResources.Lookup(2038926891))
        {
            width = 841.89;
            height = 1190.55;
        }
        else if (pageSize == StringResources.Lookup(2038926880))
        {
            width = 419.53;
            height = 595.28;
        }
        else if (pageSize == StringResources.Lookup(2038926937))
        {
            width = 612;
            height = 792;
        }
        else if (pageSize == StringResources.Lookup(2038926922))
        {
            width = 612;
            height = 1008;
        }
        else
        {
            width = 595.28;
            height = 841.89;
        }

        string orientation = GetOrientationName(detail?.PdfOrientation);
        // The second orientation name always swaps width and height, and the third swaps only when
        // the content is wider than tall. Example: content 800 by 600 under the third name with
        // the fallback size gives a page 841.89 wide and 595.28 high. A null or unmatched
        // orientation never swaps.
        bool rotate = orientation == StringResources.Lookup(2038926974) || (orientation == StringResources.Lookup(2038895574) && contentWidth > contentHeight);
        pageWidth = rotate ? height : width;
        pageHeight = rotate ? width : height;
    }
}
