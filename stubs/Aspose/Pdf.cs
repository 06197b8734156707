/*
 * Stand-in for the paid Aspose.Pdf library, which is not part of this build. Only the members
 * the program calls are here: data members and option classes are plain, and whatever would do
 * Aspose's own work (loading, saving, editing a PDF) throws NotSupportedException.
 */
using System;
using System.Collections.Generic;

namespace Aspose.Pdf
{
    public enum LoadFormat
    {
        CGM,
        HTML,
        EPUB,
        XML,
        XSLFO,
        PCL,
        XPS,
        TEX,
        SVG,
        MHT,
        PS,
        MD,
        TXT,
        APS,
        PDFXML
    }

    public enum SaveFormat
    {
        Pdf,
        None,
        Doc,
        Xps,
        Html,
        Xml,
        TeX,
        DocX,
        Svg,
        MobiXml,
        Excel,
        Epub,
        Pptx,
        Aps,
        PdfXml,
        Ps,
        Eps,
        Markdown
    }

    public enum CryptoAlgorithm
    {
        RC4x40,
        RC4x128,
        AESx128,
        AESx256
    }

    public class Document : IDisposable
    {
        public Document(string path)
        {
            throw StandIn.NotInBuild();
        }

        /// <summary>
        /// Pages and Info have no setter or initializer, so they stay null here; in Aspose.Pdf an
        /// opened Document gives its page collection and document information.
        /// </summary>
        public PageCollection Pages { get; }

        public DocumentInfo Info { get; }

        public void Save(string path)
        {
            throw StandIn.NotInBuild();
        }

        /// <summary>
        /// Dispose does nothing here, while Aspose.Pdf's Document releases what the loaded file
        /// holds.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class DocumentInfo
    {
        public string Title { get; set; }

        public string Author { get; set; }

        public string Subject { get; set; }

        public string Keywords { get; set; }
    }

    public class PageCollection
    {
        public int Count { get; }

        public void Delete(int pageNumber)
        {
            throw StandIn.NotInBuild();
        }
    }

    public abstract class SaveOptions
    {
    }

    public abstract class UnifiedSaveOptions : SaveOptions
    {
        public delegate void ConversionProgressEventHandler(object eventInfo);

        public ConversionProgressEventHandler CustomProgressHandler { get; set; }
    }

    public class DocSaveOptions : UnifiedSaveOptions
    {
        public enum DocFormat
        {
            Doc,
            DocX
        }

        public DocFormat Format { get; set; }
    }

    public class PptxSaveOptions : UnifiedSaveOptions
    {
    }
}

namespace Aspose.Pdf.Facades
{
    public class PdfFileSignature : IDisposable
    {
        public void BindPdf(Document document)
        {
            throw StandIn.NotInBuild();
        }

        public IList<string> GetSignNames()
        {
            throw StandIn.NotInBuild();
        }

        public void RemoveSignature(string name)
        {
            throw StandIn.NotInBuild();
        }

        public void Save(string path)
        {
            throw StandIn.NotInBuild();
        }

        public void Dispose()
        {
        }
    }
}
