/*
 * Converts selected PDF pages into a zipped word-processing package. ConvertPdf opens the PDF and
 * sends each selected page through AppendPage, which fills one shared body buffer and one shared
 * image list. Text flows from blocks in reading order, to groups of lines of similar size, to
 * paragraphs, to runs of words with the same formatting. Image paragraphs are merged in by their
 * vertical position. WritePackage runs only after every page is done, because the image ids and
 * file names assigned in CollectImages appear in both the body and the relationship part it
 * writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using log4net;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.DocumentLayoutAnalysis;
using UglyToad.PdfPig.DocumentLayoutAnalysis.PageSegmenter;
using UglyToad.PdfPig.DocumentLayoutAnalysis.ReadingOrderDetector;
using UglyToad.PdfPig.DocumentLayoutAnalysis.WordExtractor;

/// <summary>
/// Records the text layer of a PDF (in reading order, with headings, bold, italic and
/// font sizes) and each page's images into an editable document package.
/// </summary>
internal static partial class PdfToOdtConverter
{
    /// <summary>
    /// Used only to record images that fail to convert; every other error reaches the caller.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(typeof(PdfToOdtConverter));

    /// <summary>
    /// Built once when the type is first used: a fixed prefix and suffix around three heading
    /// styles, whose half-point sizes 32, 26 and 24 give 16, 13 and 12 point text.
    /// </summary>
    private static readonly string StylesPart = string.Concat(new string[] { StringResources.Lookup(2038923056), BuildHeadingStyle(1, 32), BuildHeadingStyle(2, 26), BuildHeadingStyle(3, 24), StringResources.Lookup(2038922480) });

    /// <summary>
    /// Records the structure of a PDF into a standalone OOXML package.
    /// </summary>
    public static void ConvertPdf(string inputPDF, string password, PageRange pageRange, string outputDocx)
    {
        var body = new StringBuilder();
        var images = new List<EmbeddedImage>();
        var pageWidth = 595.0;
        var pageHeight = 842.0;
        // Lenient parsing and skipped missing fonts let damaged or incomplete files open instead
        // of failing; the password is set only when one is given.
        var options = new ParsingOptions { UseLenientParsing = true, SkipMissingFonts = true };
        if (!string.IsNullOrEmpty(password)) options.Password = password;
        using (var document = PdfDocument.Open(inputPDF, options))
        {
            // Without a range, every page from 1 to N is converted; a range that selects nothing
            // throws before the output file is touched.
            var page_numbers = pageRange == null
                ? Enumerable.Range(1, document.NumberOfPages).ToList()
                : pageRange.GetPages(document.NumberOfPages);
            if (page_numbers.Count == 0) throw new InvalidDataException(StringResources.Lookup(2038922526));
            for (int index = 0; index < page_numbers.Count; index++)
            {
                var page = document.GetPage(page_numbers[index]);
                // Only the first selected page sets the section size and the image width cap for
                // all later pages. The separator goes before every page but the first, so the body
                // never starts with one.
                if (index == 0) { pageWidth = page.Width; pageHeight = page.Height; }
                else body.Append(StringResources.Lookup(2038922543));
                // 108 points is the two 1080-twip margins set in WritePackage (1080 / 20 = 54
                // points per side); a 595-point page allows images up to 487 points wide.
                AppendPage(page, body, images, pageWidth - 108);
            }
        }
        WritePackage(outputDocx, body.ToString(), images, pageWidth, pageHeight);
    }

    private static void AppendPage(Page page, StringBuilder body, List<EmbeddedImage> images, double maxImageWidth)
    {
        // Words rejected by WordPredicate never reach the blocks, the body size or the paragraphs.
        List<Word> words = page.GetWords(NearestNeighbourWordExtractor.Instance)
            .Where(DelegateCache.WordPredicate ?? (DelegateCache.WordPredicate = DelegateCache.Instance.HasVisibleText))
            .ToList();
        List<TextBlock> blocks;
        // Segmentation runs only when there are words, so a page with only images adds just its
        // image paragraphs.
        if (words.Count != 0)
        {
            // Blocks from the reading-order detector are then sorted by the integer key from
            // BlockReadingOrder; OrderBy is stable, so blocks with equal keys keep the detector's
            // order.
            blocks = UnsupervisedReadingOrderDetector.Instance.Get(DocstrumBoundingBoxes.Instance.GetBlocks(words))
                .OrderBy(DelegateCache.BlockReadingOrder ?? (DelegateCache.BlockReadingOrder = DelegateCache.Instance.GetReadingOrder))
                .ToList();
        }
        else
        {
            blocks = new List<TextBlock>();
        }
        double bodySize = GetBodyFontSize(words);
        // PDF y grows upward, so sorting by Top descending puts the highest image first, matching
        // the top-down order of the blocks.
        List<PositionedFragment> fragments = CollectImages(page, images, maxImageWidth)
            .OrderByDescending(DelegateCache.FragmentTop ?? (DelegateCache.FragmentTop = DelegateCache.Instance.GetTop))
            .ToList();
        int next = 0;
        foreach (TextBlock block in blocks)
        {
            // Two-pointer merge: each image whose top lies above a block's top goes before that
            // block. Example: images at 700 and 300, blocks at 750 and 500 give block 750, image
            // 700, block 500, then image 300 from the trailing loop.
            while (next < fragments.Count && fragments[next].Top > block.BoundingBox.Top)
            {
                body.Append(fragments[next++].Xml);
            }
            foreach (List<TextLine> group in GroupLinesBySize(block.TextLines))
            {
                body.Append(BuildParagraph(group, bodySize));
            }
        }
        // Images below the last block, or every image on a page without text, follow the text.
        while (next < fragments.Count)
        {
            body.Append(fragments[next++].Xml);
        }
    }

    /// <summary>
    /// Groups the filtered letters by font size and returns the key of the group ranked first by
    /// GroupCountKey.
    /// </summary>
    private static double GetBodyFontSize(List<Word> words)
    {
        IGrouping<double, Letter> mostCommon = words
            .SelectMany(DelegateCache.WordLetters ?? (DelegateCache.WordLetters = DelegateCache.Instance.GetLetters))
            .Where(DelegateCache.LetterPredicate ?? (DelegateCache.LetterPredicate = DelegateCache.Instance.IsVisibleLetter))
            .GroupBy(DelegateCache.LetterFontSize ?? (DelegateCache.LetterFontSize = DelegateCache.Instance.GetFontSize))
            .OrderByDescending(DelegateCache.GroupCountKey ?? (DelegateCache.GroupCountKey = DelegateCache.Instance.GetGroupCount))
            .FirstOrDefault();
        if (mostCommon != null && !(mostCommon.Key <= 0d))
        {
            return mostCommon.Key;
        }
        // Reached when no letter passes the filter or the winning size is zero or negative;
        // headings are then judged against 11 points.
        return 11d;
    }

    /// <summary>
    /// A group's reference size is the median size of its first line and does not change as lines
    /// join. A line starts a new group when its size and the reference differ by more than 15%
    /// either way. Lines measuring 0 always join the current group, and a group whose first line
    /// measured 0 takes every later line. Example: with reference 10, a line at 11.5 (ratio 1.15)
    /// joins, but a line at 12 (ratio 1.2) starts a group with reference 12.
    /// </summary>
    private static List<List<TextLine>> GroupLinesBySize(IReadOnlyList<TextLine> lines)
    {
        var groups = new List<List<TextLine>>();
        double groupSize = 0d;
        foreach (TextLine line in lines)
        {
            double size = GetMedianSize(line.Words);
            if (groups.Count == 0 || size > 0d && groupSize > 0d && Math.Max(size, groupSize) / Math.Min(size, groupSize) > 1.15)
            {
                groups.Add(new List<TextLine>());
                groupSize = size;
            }
            groups[groups.Count - 1].Add(line);
        }
        return groups;
    }

    /// <summary>
    /// Returns the upper median of the positive letter sizes. Example: [9, 10, 12, 14] gives index
    /// 2, so 12. A return of 0 means nothing could be measured.
    /// </summary>
    private static double GetMedianSize(IEnumerable<Word> words)
    {
        List<double> sizes = words
            .SelectMany(DelegateCache.WordLetterSource ?? (DelegateCache.WordLetterSource = DelegateCache.Instance.GetWordLetters))
            .Where(DelegateCache.LetterFilter ?? (DelegateCache.LetterFilter = DelegateCache.Instance.IsKeptLetter))
            .Select(DelegateCache.LetterSize ?? (DelegateCache.LetterSize = DelegateCache.Instance.GetLetterSize))
            .Where(DelegateCache.IsPositiveSize ?? (DelegateCache.IsPositiveSize = DelegateCache.Instance.IsPositive))
            .OrderBy(DelegateCache.SizeIdentity ?? (DelegateCache.SizeIdentity = DelegateCache.Instance.GetSize))
            .ToList();
        if (sizes.Count != 0)
        {
            return sizes[sizes.Count / 2];
        }
        return 0d;
    }

    private static string BuildParagraph(List<TextLine> lines, double bodySize)
    {
        double size = GetMedianSize(lines.SelectMany(DelegateCache.LineWords ?? (DelegateCache.LineWords = DelegateCache.Instance.GetWords)));
        // An unmeasurable group takes the body size, which is below every threshold and so gets no
        // style.
        if (size <= 0d)
        {
            size = bodySize;
        }
        string style = null;
        // The style is chosen by the ratio to the body size, largest first. With body 10: 16 or
        // more takes the first style, 13 to under 16 the second, and 11.2 to under 13 the third,
        // but only for one or two lines. A long passage that is slightly larger stays plain text.
        if (size >= bodySize * 1.6)
        {
            style = StringResources.Lookup(2038922621);
        }
        else if (size >= bodySize * 1.3)
        {
            style = StringResources.Lookup(2038922604);
        }
        else if (size >= bodySize * 1.12 && lines.Count <= 2)
        {
            style = StringResources.Lookup(2038922655);
        }
        var paragraph = new StringBuilder(StringResources.Lookup(2038922638));
        if (style != null)
        {
            paragraph.Append(StringResources.Lookup(2038922626)).Append(style).Append(StringResources.Lookup(2038922661));
        }
        // Null until the first word, so the first word never flushes an empty run.
        string runProperties = null;
        var runText = new StringBuilder();
        for (int lineIndex = 0; lineIndex < lines.Count; lineIndex++)
        {
            IReadOnlyList<Word> lineWords = lines[lineIndex].Words;
            for (int wordIndex = 0; wordIndex < lineWords.Count; wordIndex++)
            {
                Word word = lineWords[wordIndex];
                string text = word.Text;
                // Only the group's final word gets no separator; line ends get the same separator
                // as the gaps between words, so the lines of a group flow into one paragraph.
                bool isLast = lineIndex == lines.Count - 1 && wordIndex == lineWords.Count - 1;
                string separator = isLast ? string.Empty : StringResources.Lookup(2038903988);
                // If a non-final line ends in a word longer than one character that ends with this
                // marker, and the next line starts lowercase, the word loses its final character
                // and no separator follows, which joins the two words. A next line exists here
                // because the word ends its line but not the group; a next line without words
                // gives an empty string and no join.
                if (wordIndex == lineWords.Count - 1 && !isLast && text.Length > 1 && text.EndsWith(StringResources.Lookup(2038900572), StringComparison.Ordinal))
                {
                    string nextWord = lines[lineIndex + 1].Words.FirstOrDefault()?.Text ?? string.Empty;
                    if (nextWord.Length > 0 && char.IsLower(nextWord[0]))
                    {
                        text = text.Substring(0, text.Length - 1);
                        separator = string.Empty;
                    }
                }
                string properties = GetRunProperties(word);
                // A change in the property string flushes the run built so far. The string
                // comparison is the whole test, so equal formatting must always produce an equal
                // string.
                if (runProperties != null && properties != runProperties)
                {
                    AppendRun(paragraph, runProperties, runText.ToString());
                    runText.Clear();
                }
                runProperties = properties;
                runText.Append(text).Append(separator);
            }
        }
        // Still null only when the group had no words at all.
        if (runProperties != null)
        {
            AppendRun(paragraph, runProperties, runText.ToString());
        }
        return paragraph.Append(StringResources.Lookup(2038922707)).ToString();
    }

    /// <summary>
    /// The first letter passing FirstLetterPredicate supplies the bold and italic flags, or the
    /// first letter if none passes; markers in the lowercased font name can also set either flag.
    /// The size is the average LetterScore doubled and rounded to half points, so 10.5 gives 21.
    /// Math.Round rounds halves to even, so 10.25 gives 20.5, then 20. A word without letters gets
    /// no size. The fixed order of appends keeps equal formatting as equal strings.
    /// </summary>
    private static string GetRunProperties(Word word)
    {
        Letter first = word.Letters.FirstOrDefault(DelegateCache.FirstLetterPredicate ?? (DelegateCache.FirstLetterPredicate = DelegateCache.Instance.IsVisibleFirstLetter))
            ?? word.Letters.FirstOrDefault();
        string fontName = (word.FontName ?? string.Empty).ToLowerInvariant();
        bool bold = (first?.FontDetails?.IsBold ?? false)
            || fontName.Contains(StringResources.Lookup(2038922692))
            || fontName.Contains(StringResources.Lookup(2038922747))
            || fontName.Contains(StringResources.Lookup(2038922735));
        bool italic = (first?.FontDetails?.IsItalic ?? false)
            || fontName.Contains(StringResources.Lookup(2038922723))
            || fontName.Contains(StringResources.Lookup(2038923796));
        int halfPoints = (int)Math.Round((word.Letters.Count == 0
            ? 0d
            : word.Letters.Average(DelegateCache.LetterScore ?? (DelegateCache.LetterScore = DelegateCache.Instance.GetLetterScore))) * 2d);
        var properties = new StringBuilder();
        if (bold)
        {
            properties.Append(StringResources.Lookup(2038923782));
        }
        if (italic)
        {
            properties.Append(StringResources.Lookup(2038923835));
        }
        if (halfPoints > 0)
        {
            properties.Append(StringResources.Lookup(2038923820)).Append(halfPoints).Append(StringResources.Lookup(2038923864)).Append(halfPoints).Append(StringResources.Lookup(2038923841));
        }
        return properties.ToString();
    }

    /// <summary>
    /// Empty text adds no run element, and empty properties leave out the properties element; this
    /// is where word text is escaped for the markup.
    /// </summary>
    private static void AppendRun(StringBuilder paragraph, string properties, string text)
    {
        if (text.Length == 0)
        {
            return;
        }
        paragraph.Append(StringResources.Lookup(2038923895));
        if (properties.Length > 0)
        {
            paragraph.Append(StringResources.Lookup(2038923883)).Append(properties).Append(StringResources.Lookup(2038923933));
        }
        paragraph.Append(StringResources.Lookup(2038923916)).Append(EscapeXml(text)).Append(StringResources.Lookup(2038923949));
    }

    /// <summary>
    /// Each image is handled on its own: a failure is logged with the page number and the loop
    /// moves on, so only that image is lost.
    /// </summary>
    private static List<PositionedFragment> CollectImages(Page page, List<EmbeddedImage> images, double maxWidth)
    {
        var fragments = new List<PositionedFragment>();
        foreach (IPdfImage image in page.GetImages())
        {
            try
            {
                // Masks and images under 2 points wide or tall are skipped before they get a
                // number.
                if (image.IsImageMask || image.Bounds.Width < 2d || image.Bounds.Height < 2d)
                {
                    continue;
                }
                byte[] raw = image.RawMemory.ToArray();
                string extension;
                byte[] data;
                // Bytes 255, 216 are the JPEG start-of-image marker, so such data is kept as is;
                // any other image must convert to PNG or it is dropped.
                if (raw.Length > 2 && raw[0] == 255 && raw[1] == 216)
                {
                    data = raw;
                    extension = StringResources.Lookup(2038895432);
                }
                else if (image.TryGetPng(out data))
                {
                    extension = StringResources.Lookup(2038895540);
                }
                else
                {
                    continue;
                }
                // The list is shared across pages, so numbers keep counting and stay unique in the
                // package; two images on page 1 make the first image on page 2 number 3.
                int number = images.Count + 1;
                var embedded = new EmbeddedImage
                {
                    ImageId = StringResources.Lookup(2038923992) + number.ToString(),
                    ImageFileName = StringResources.Lookup(2038923977) + number.ToString() + StringResources.Lookup(2038892319) + extension,
                    ImageData = data
                };
                images.Add(embedded);
                double width = image.Bounds.Width;
                double height = image.Bounds.Height;
                // Only the width is capped, and the height is scaled by the same factor: 800×400
                // with a 487-point cap becomes 487×243.5. Tall images are not reduced.
                if (width > maxWidth)
                {
                    height *= maxWidth / width;
                    width = maxWidth;
                }
                // 12700 EMUs per point (914400 per inch divided by 72), with fractions truncated;
                // Top stays in PDF coordinates for the merge in AppendPage.
                fragments.Add(new PositionedFragment
                {
                    Top = image.Bounds.Top,
                    Xml = BuildImageParagraph(embedded, number, (long)(width * 12700d), (long)(height * 12700d))
                });
            }
            catch (Exception ex)
            {
                Log.Info(StringResources.Lookup(2038924029) + page.Number.ToString() + StringResources.Lookup(2038924002) + ex.Message);
            }
        }
        return fragments;
    }

    /// <summary>
    /// The number is inserted three times, beside the file name and ImageId; ImageId links to the
    /// relationship WritePackage writes. The extent is built once and used twice, so both places
    /// carry the same size.
    /// </summary>
    private static string BuildImageParagraph(EmbeddedImage image, int number, long widthEmu, long heightEmu)
    {
        string extent = StringResources.Lookup(2038924041) + widthEmu.ToString() + StringResources.Lookup(2038924092) + heightEmu.ToString() + StringResources.Lookup(2038899752);
        return StringResources.Lookup(2038924081) + extent + StringResources.Lookup(2038924183) + number.ToString()
            + StringResources.Lookup(2038924222) + number.ToString() + StringResources.Lookup(2038924201) + number.ToString()
            + StringResources.Lookup(2038923341) + image.ImageFileName + StringResources.Lookup(2038923388) + image.ImageId
            + StringResources.Lookup(2038923446) + extent + StringResources.Lookup(2038923532);
    }

    private static void WritePackage(string outputPath, string body, List<EmbeddedImage> images, double pageWidth, double pageHeight)
    {
        // ZipFile.Open in Create mode will not open an existing file, so earlier output is removed
        // first.
        DocumentConverter.DeleteIfExists(outputPath);
        using (ZipArchive archive = ZipFile.Open(outputPath, ZipArchiveMode.Create))
        {
            WriteEntry(archive, StringResources.Lookup(2038916026), StringResources.Lookup(2038923702));
            WriteEntry(archive, StringResources.Lookup(2038915364), StringResources.Lookup(2038925112));
            // Relationship entries are gathered while the images are written, and the part is
            // closed and stored only after the loop.
            var relationships = new StringBuilder(StringResources.Lookup(2038924343));
            foreach (EmbeddedImage image in images)
            {
                relationships.Append(StringResources.Lookup(2038924577)).Append(image.ImageId).Append(StringResources.Lookup(2038924614)).Append(image.ImageFileName).Append(StringResources.Lookup(2038923841));
                // JPEG and PNG data is already compressed, so images are stored as they are while
                // the text parts use Optimal.
                using (Stream stream = archive.CreateEntry(StringResources.Lookup(2038924766) + image.ImageFileName, CompressionLevel.NoCompression).Open())
                {
                    stream.Write(image.ImageData, 0, image.ImageData.Length);
                }
            }
            WriteEntry(archive, StringResources.Lookup(2038924748), relationships.Append(StringResources.Lookup(2038924779)).ToString());
            WriteEntry(archive, StringResources.Lookup(2038925842), StylesPart);
            // Added only when the first page is wider than it is tall.
            string orientation = pageWidth > pageHeight ? StringResources.Lookup(2038925884) : string.Empty;
            // 1080 twips is 54 points, or 0.75 inch, on all four sides, matching the 108-point
            // image cap in ConvertPdf.
            int margin = 1080;
            // Points times 20 gives twips: a 595 × 842 page becomes 11900 × 16840.
            WriteEntry(archive, StringResources.Lookup(2038925856), string.Concat(new string[]
            {
                StringResources.Lookup(2038925896),
                body,
                StringResources.Lookup(2038926158),
                ((int)Math.Round(pageWidth * 20d)).ToString(),
                StringResources.Lookup(2038926192),
                ((int)Math.Round(pageHeight * 20d)).ToString(),
                StringResources.Lookup(2038899752),
                orientation,
                StringResources.Lookup(2038926178),
                margin.ToString(),
                StringResources.Lookup(2038926219),
                margin.ToString(),
                StringResources.Lookup(2038926265),
                margin.ToString(),
                StringResources.Lookup(2038926244),
                margin.ToString(),
                StringResources.Lookup(2038926293)
            }));
        }
    }

    /// <summary>
    /// Fills one style template: level twice, level − 1 once and halfPoints twice; level 2 with 26
    /// gives 13-point text and 1 as the lowered value.
    /// </summary>
    private static string BuildHeadingStyle(int level, int halfPoints)
    {
        return StringResources.Lookup(2038925375) + level.ToString() + StringResources.Lookup(2038925384) + level.ToString()
            + StringResources.Lookup(2038925416) + (level - 1).ToString() + StringResources.Lookup(2038925582) + halfPoints.ToString()
            + StringResources.Lookup(2038923864) + halfPoints.ToString() + StringResources.Lookup(2038925602);
    }

    private static void WriteEntry(ZipArchive archive, string name, string content)
    {
        // Each stream is closed before the next entry is created, since Create mode allows only
        // one open entry at a time.
        using (Stream stream = archive.CreateEntry(name, CompressionLevel.Optimal).Open())
        {
            // UTF-8 without a byte order mark.
            byte[] bytes = new UTF8Encoding(false).GetBytes(content);
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    /// <summary>
    /// Drops characters XML 1.0 does not allow: lone surrogates, controls other than tab, LF and
    /// CR, and U+FFFE and U+FFFF. It then escapes &amp;, &lt; and &gt;. Example: 'a', U+0001,
    /// '&lt;', 'b' becomes a, escaped &lt;, b.
    /// </summary>
    internal static string EscapeXml(string text)
    {
        var builder = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (char.IsHighSurrogate(c) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
            {
                // ++i uses up the low surrogate so it is not checked again as a lone one.
                builder.Append(c).Append(text[++i]);
                continue;
            }
            if (char.IsSurrogate(c))
            {
                continue;
            }
            if (c < ' ' && c != '\t' && c != '\n' && c != '\r')
            {
                continue;
            }
            if (c == '\uFFFE' || c == '\uFFFF')
            {
                continue;
            }
            switch (c)
            {
                case '&':
                    builder.Append(StringResources.Lookup(2038925638));
                    break;
                case '<':
                    builder.Append(StringResources.Lookup(2038925690));
                    break;
                case '>':
                    builder.Append(StringResources.Lookup(2038925681));
                    break;
                default:
                    builder.Append(c);
                    break;
            }
        }
        return builder.ToString();
    }

    [Serializable]
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Each field is set from Instance on first use and reused by every later call.
        /// </summary>
        public static Func<Word, bool> WordPredicate;
        public static Func<TextBlock, int> BlockReadingOrder;
        public static Func<PositionedFragment, double> FragmentTop;
        public static Func<Word, IEnumerable<Letter>> WordLetters;
        public static Func<Letter, bool> LetterPredicate;
        public static Func<Letter, double> LetterFontSize;
        public static Func<IGrouping<double, Letter>, int> GroupCountKey;
        public static Func<Word, IEnumerable<Letter>> WordLetterSource;
        public static Func<Letter, bool> LetterFilter;
        public static Func<Letter, double> LetterSize;
        public static Func<double, bool> IsPositiveSize;
        public static Func<double, double> SizeIdentity;
        public static Func<TextLine, IEnumerable<Word>> LineWords;
        public static Func<Letter, bool> FirstLetterPredicate;
        public static Func<Letter, double> LetterScore;
        public static readonly DelegateCache Instance = new DelegateCache();

        /// <summary>Words with visible text.</summary>
        internal bool HasVisibleText(Word w) => !string.IsNullOrWhiteSpace(w.Text);

        internal int GetReadingOrder(TextBlock b) => b.ReadingOrder;

        internal double GetTop(PositionedFragment f) => f.Top;

        internal IEnumerable<Letter> GetLetters(Word w) => w.Letters;

        /// <summary>Letters with visible text.</summary>
        internal bool IsVisibleLetter(Letter l) => !string.IsNullOrWhiteSpace(l.Value);

        internal double GetFontSize(Letter l) => l.PointSize;

        internal int GetGroupCount(IGrouping<double, Letter> g) => g.Count();

        internal IEnumerable<Letter> GetWordLetters(Word w) => w.Letters;

        internal bool IsKeptLetter(Letter l) => !string.IsNullOrWhiteSpace(l.Value);

        internal double GetLetterSize(Letter l) => l.PointSize;

        internal bool IsPositive(double size) => size > 0d;

        internal double GetSize(double size) => size;

        internal IEnumerable<Word> GetWords(TextLine line) => line.Words;

        internal bool IsVisibleFirstLetter(Letter l) => !string.IsNullOrWhiteSpace(l.Value);

        internal double GetLetterScore(Letter l) => l.PointSize;
    }

    /// <summary>
    /// ImageId links the picture paragraph to its relationship; ImageFileName is both the zip entry
    /// name under a fixed folder and the relationship target; ImageData holds JPEG bytes or
    /// converted PNG.
    /// </summary>
    private sealed class EmbeddedImage
    {
        public string ImageId;
        public string ImageFileName;
        public byte[] ImageData;
    }

    /// <summary>
    /// Top is the image's upper edge in PDF coordinates, used only for ordering and merging with
    /// text blocks; Xml is the finished paragraph added to the body.
    /// </summary>
    private sealed class PositionedFragment
    {
        public double Top;
        public string Xml;
    }
}
