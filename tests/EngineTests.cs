/*
 * Runs the conversion engine end to end on files made in a temporary folder. Each fact builds an
 * input: a hand-written PDF, a PNG, an NPOI workbook or a CSV. It then calls
 * ConversionService.ConvertByKind through Convert with a ConversionDetail that picks the target
 * type and options, and reopens the output with PdfSharp, ZipFile, NPOI or File to check pages,
 * title, encryption, text or cell values. xUnit builds a new instance for each fact, so the
 * constructor makes a fresh random folder and Dispose deletes it with all its contents. The last
 * fact calls LibreOffice.Convert directly instead of going through the service.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using ObroTra.BaseTools.Rules.Actions;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace ObroTraConverter.Tests
{
    /// <summary>
    /// The free engine, called as DocConversionAction.TryConvertWithFreeEngine calls it. Target
    /// types are hidden names, so they are given as the stand-in reads them.
    /// </summary>
    public class EngineTests : IDisposable
    {
        /// <summary>
        /// Target type and option strings come from StringResources by numeric id rather than from
        /// literals, and they are read once when the class is first used.
        /// </summary>
        private static readonly string PdfType = StringResources.Lookup(2038895520);
        private static readonly string TextType = StringResources.Lookup(2038895530);
        private static readonly string WordType = StringResources.Lookup(2038910180);
        private static readonly string CsvType = StringResources.Lookup(2038907079);
        private static readonly string Rc4x128 = StringResources.Lookup(2038915798);
        private static readonly string Semicolon = StringResources.Lookup(2038909342);

        /// <summary>
        /// The folder gets a random name under the system temp path, fixed for each instance, so
        /// facts do not share files even though PathOf reuses names such as in.pdf.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public EngineTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The recursive delete also removes the lo folder passed to LibreOffice.Convert as its
            // output folder.
            Directory.Delete(folder, true);
        }

        private string PathOf(string name)
        {
            return Path.Combine(folder, name);
        }

        /// <summary>
        /// Every engine fact goes through here. When the caller gives no outputs list, a throwaway
        /// one is made, so only the workbook fact, which passes its own list, can read back which
        /// files were written.
        /// </summary>
        private static bool Convert(ComboKey kind, string input, string output, ConversionDetail detail, List<string> outputs = null)
        {
            return new ConversionService(null).ConvertByKind(kind, input, output, detail, outputs ?? new List<string>());
        }

        /// <summary>A PDF whose page i says "Page i hello".</summary>
        private string MakePdf(int pages)
        {
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>" };
            // Object numbers are the list position plus one: the catalog is 1, the page tree 2,
            // the font 3, and page i is 4 + 2(i - 1). With three pages the Kids list is 4, 6 and
            // 8.
            objects.Add("<< /Type /Pages /Kids [" + string.Join(" ", Enumerable.Range(0, pages).Select(i => (4 + 2 * i) + " 0 R")) + "] /Count " + pages + " >>");
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>");
            for (int i = 1; i <= pages; i++)
            {
                string content = "BT /F1 24 Tf 72 700 Td (Page " + i + " hello) Tj ET";
                // Each page's content stream is the object right after the page, 5 + 2(i - 1), so
                // 5, 7 and 9 for three pages.
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * (i - 1)) + " 0 R >>");
                // The string length of content equals its byte count because it is all ASCII and
                // is written with Encoding.ASCII.
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
            }
            var text = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                // The offset is the builder length before the object is appended. Since every
                // character is ASCII, these character offsets equal the byte offsets the xref
                // table needs.
                offsets.Add(text.Length);
                text.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = text.Length;
            // The table starts at object 0, the free-list head, so it has objects.Count + 1
            // entries, matching the /Size written in the trailer.
            text.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                text.Append(offset.ToString("D10")).Append(" 00000 n \n");
            // startxref points at the offset taken just before the xref keyword was appended.
            text.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            string path = PathOf("in.pdf");
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes(text.ToString()));
            return path;
        }

        [Fact]
        public void PdfToPdfKeepsTheRangeSetsTheTitleAndEncrypts()
        {
            string output = PathOf("out.pdf");
            var detail = new ConversionDetail
            {
                ConvertToType = PdfType, PageRange = "2-3", PdfTitle = "Report",
                PdfSecurity = new SecurityInfo { EncryptionEnabled = true, EncryptAlgo = Rc4x128, EncryptUserPassword = "user", EncryptOwnerPassword = "owner" }
            };

            // The source has three pages and the range 2-3 keeps two of them.
            Assert.True(Convert(ComboKey.Pdf, MakePdf(3), output, detail));

            // Opening without a password must throw, which shows the output is encrypted. The next
            // open, with the user password, checks the page count and title.
            Assert.ThrowsAny<Exception>(() => PdfReader.Open(output, PdfDocumentOpenMode.Import).Dispose());
            using (PdfDocument result = PdfReader.Open(output, "user", PdfDocumentOpenMode.Import))
            {
                Assert.Equal(2, result.PageCount);
                Assert.Equal("Report", result.Info.Title);
            }

            string unlocked = PathOf("unlocked.pdf");
            // Converting the encrypted file to PDF again with only DecryptPassword set must give a
            // file that opens with no password and still has two pages.
            Assert.True(Convert(ComboKey.Pdf, output, unlocked, new ConversionDetail { ConvertToType = PdfType, PdfSecurity = new SecurityInfo { DecryptPassword = "user" } }));
            using (PdfDocument result = PdfReader.Open(unlocked, PdfDocumentOpenMode.Import))
                Assert.Equal(2, result.PageCount);
        }

        [Fact]
        public void PdfToTextKeepsTheRange()
        {
            string output = PathOf("out.txt");
            // Text extraction honours the same range: the lines drawn on pages 2 and 3 are
            // present, and nothing starting with Page 1 is.
            Assert.True(Convert(ComboKey.Pdf, MakePdf(3), output, new ConversionDetail { ConvertToType = TextType, PageRange = "2-3" }));
            string text = File.ReadAllText(output);
            Assert.Contains("Page 2 hello", text);
            Assert.Contains("Page 3 hello", text);
            Assert.DoesNotContain("Page 1", text);
        }

        [Fact]
        public void PdfToWordProcessingDocumentWritesAPackage()
        {
            string output = PathOf("out.docx");
            Assert.True(Convert(ComboKey.Pdf, MakePdf(1), output, new ConversionDetail { ConvertToType = WordType }));
            // A .docx is a ZIP package, so the test checks only that the output opens as a ZIP
            // with at least one entry.
            using (ZipArchive package = ZipFile.OpenRead(output))
                Assert.NotEmpty(package.Entries);
        }

        [Fact]
        public void ImageToPdfGivesOnePageWithTheTitle()
        {
            string png = PathOf("in.png");
            // A blank 200 by 100 bitmap saved as PNG is the input. Its pixels are not checked,
            // only the page count and title of the PDF.
            using (var bitmap = new Bitmap(200, 100))
                bitmap.Save(png, ImageFormat.Png);
            string output = PathOf("out.pdf");

            Assert.True(Convert(ComboKey.Imaging, png, output, new ConversionDetail { ConvertToType = PdfType, PdfTitle = "Picture" }));

            using (PdfDocument result = PdfReader.Open(output, PdfDocumentOpenMode.Import))
            {
                Assert.Equal(1, result.PageCount);
                Assert.Equal("Picture", result.Info.Title);
            }
        }

        [Fact]
        public void WorkbookToCsvTakesTheFirstSheetWithTheDelimiter()
        {
            string book = PathOf("book.xlsx");
            // Two sheets are written so that CsvFirstSheetOnly can be seen to leave out the
            // second. The first row has a text cell containing the delimiter and a numeric cell.
            var workbook = new NPOI.XSSF.UserModel.XSSFWorkbook();
            var row = workbook.CreateSheet("First").CreateRow(0);
            row.CreateCell(0).SetCellValue("a;b");
            row.CreateCell(1).SetCellValue(2);
            workbook.CreateSheet("Second").CreateRow(0).CreateCell(0).SetCellValue("other");
            using (FileStream file = File.Create(book))
                workbook.Write(file);
            var outputs = new List<string>();

            Assert.True(Convert(ComboKey.Cells, book, PathOf("book.csv"), new ConversionDetail { ConvertToType = CsvType, CsvDelimiter = Semicolon, CsvFirstSheetOnly = true }, outputs));

            // Exactly one output is expected. The text cell is quoted because it contains the
            // delimiter, and the number 2 is written as 2, giving "a;b";2.
            Assert.Equal("\"a;b\";2", File.ReadAllText(Assert.Single(outputs)).Trim());
        }

        [Fact]
        public void CsvToXlsxKeepsNumbers()
        {
            string csv = PathOf("in.csv");
            // The CSV is comma-separated with a header row. Row 1, cell 1 holds 3, which must come
            // back as a numeric cell rather than text.
            File.WriteAllText(csv, "name,value\r\nc,3\r\n");
            string output = PathOf("out.xlsx");

            // Here the target type is the literal xlsx rather than a looked-up string.
            Assert.True(Convert(ComboKey.Cells, csv, output, new ConversionDetail { ConvertToType = "xlsx" }));

            using (FileStream file = File.OpenRead(output))
                Assert.Equal(3, new NPOI.XSSF.UserModel.XSSFWorkbook(file).GetSheetAt(0).GetRow(1).GetCell(1).NumericCellValue);
        }

        [Fact]
        public void LibreOfficeMakesAPdfOfADocument()
        {
            string text = PathOf("doc.txt");
            File.WriteAllText(text, "Hello from LibreOffice\n");

            // LibreOffice.Convert takes the input, a target extension, null and an output folder,
            // and returns the paths it wrote. Exactly one file, a .pdf starting with the PDF
            // header, is expected.
            string[] made = LibreOffice.Convert(text, "pdf", null, PathOf("lo"));

            Assert.Equal(".pdf", Path.GetExtension(Assert.Single(made)));
            Assert.StartsWith("%PDF", File.ReadAllText(made[0]));
        }
    }
}
