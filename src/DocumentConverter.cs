/*
 * Renders selected document pages to bitmaps through Docnet and yields each one with its page
 * number.
 */
using Docnet.Core.Models;
using Docnet.Core.Readers;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

internal static partial class DocumentConverter
{
    internal static IEnumerable<KeyValuePair<int, Bitmap>> RenderIndexedBitmaps(string filePath, string password, int dpi, int maxPages, PageRange pageSelection)
    {
        // OpenDocReader receives dpi / 72 as a scale, so 144 dpi gives 2.0. The reader stays open
        // until enumeration ends or the enumerator is disposed.
        using (IDocReader docReader = OpenDocReader(filePath, password, dpi / 72d))
        {
            foreach (int pageNumber in SelectPageNumbers(docReader, pageSelection).Take(maxPages))
            {
                Bitmap bitmap;
                // Page numbers from SelectPageNumbers are 1-based, while Docnet indexes pages from
                // 0.
                using (IPageReader pageReader = docReader.GetPageReader(pageNumber - 1))
                {
                    bitmap = ImageFrameReader.CreateBitmapFromRgba(pageReader.GetImage(RenderFlags.RenderAnnotations), pageReader.GetPageWidth(), pageReader.GetPageHeight(), dpi);
                }
                yield return new KeyValuePair<int, Bitmap>(pageNumber, bitmap);
            }
        }
    }
}
