/*
 * Stand-in for the paid Aspose.Cells library, which is not part of this build. The program only
 * lists these format names (by reflection), so the enums are all there is.
 */
namespace Aspose.Cells
{
    public enum LoadFormat
    {
        Auto,
        Csv,
        Xlsx,
        Tsv,
        TabDelimited,
        Html,
        MHtml,
        Ods,
        Excel97To2003,
        SpreadsheetML,
        Xlsb,
        Ots,
        Numbers,
        Fods,
        Sxc,
        Xml,
        Unknown,
        Image,
        Json
    }

    public enum SaveFormat
    {
        Auto,
        Csv,
        Xlsx,
        Xlsm,
        Xltx,
        Xltm,
        Xlam,
        Tsv,
        TabDelimited,
        Html,
        MHtml,
        Ods,
        Excel97To2003,
        SpreadsheetML,
        Xlsb,
        Unknown,
        Pdf,
        Xps,
        Tiff,
        Svg,
        Dif,
        Ots,
        Xlt,
        Xml,
        Numbers,
        Markdown,
        Fods
    }
}
