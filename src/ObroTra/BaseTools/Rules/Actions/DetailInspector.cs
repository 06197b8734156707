namespace ObroTra.BaseTools.Rules.Actions
{
    // Tells whether a conversion carries PDF document info to apply
    internal static class DetailInspector
    {
        // True when any of the title, author, subject or keywords is set; these are the fields
        // DocumentConverter.ApplyDocumentInfo and DocConversionAction.SetPdfInfo write.
        public static bool HasMetadata(ConversionDetail d)
        {
            return !string.IsNullOrWhiteSpace(d.PdfTitle) || !string.IsNullOrWhiteSpace(d.PdfAuthor) ||
                   !string.IsNullOrWhiteSpace(d.PdfSubject) || !string.IsNullOrWhiteSpace(d.PdfKeywords);
        }
    }
}
