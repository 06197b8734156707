/*
 * A serializable set of settings for a conversion action, covering source and target types, image,
 * PDF, CSV and e-mail options, and what happens after converting. Clone copies every property into
 * a new instance. GetTiffImageCompression turns the ImageCompression string into an enum value of
 * the caller's choosing and falls back to a default when that fails.
 */
using ObroTra.Diagnostics;
using log4net;
using System;

namespace ObroTra.BaseTools.Rules.Actions
{
    // options for Convert action
    [Serializable]
    public class ConversionDetail
    {
        public ConversionDetail()
        {

        }

        public string ConvertFromType { get; set; }
        public string ConvertToType { get; set; }
        public String SaveFilenameFormat { get; set; }

        public int ImageResolution { get; set; }

        public int ImageQuality { get; set; }

        public string ImageCompression { get; set; }

        public bool CellsAutofitRowsColumns { get; set; }

        public SecurityInfo PdfSecurity { get; set; }

        public bool PdfFitToPage { get; set; }

        public bool PdfMargins { get; set; }

        public bool EmailSkipHeader { get; set; }

        public bool EmailSkipAttachments { get; set; }

        public string PdfPageSize { get; set; }
        public string PdfOrientation { get; set; }
        public string PdfTitle { get; set; }
        public string PdfAuthor { get; set; }
        public string PdfSubject { get; set; }
        public string PdfKeywords { get; set; }
        public string PageRange { get; set; }

        public string CsvDelimiter { get; set; }
        public string CsvEncoding { get; set; }
        public bool CsvFirstSheetOnly { get; set; }

        public string AfterConverting { get; set; }
        public string AfterConvertingFolder { get; set; }

        /// <summary>
        /// A shallow copy: strings are immutable, but the new object shares the same PdfSecurity
        /// instance as the original.
        /// </summary>
        public ConversionDetail Clone()
        {
            return new ConversionDetail
            {
                ConvertFromType = ConvertFromType,
                ConvertToType = ConvertToType,
                SaveFilenameFormat = SaveFilenameFormat,
                ImageResolution = ImageResolution,
                ImageQuality = ImageQuality,
                ImageCompression = ImageCompression,
                CellsAutofitRowsColumns = CellsAutofitRowsColumns,
                PdfSecurity = PdfSecurity,
                PdfFitToPage = PdfFitToPage,
                PdfMargins = PdfMargins,
                EmailSkipHeader = EmailSkipHeader,
                EmailSkipAttachments = EmailSkipAttachments,
                PdfPageSize = PdfPageSize,
                PdfOrientation = PdfOrientation,
                PdfTitle = PdfTitle,
                PdfAuthor = PdfAuthor,
                PdfSubject = PdfSubject,
                PdfKeywords = PdfKeywords,
                PageRange = PageRange,
                CsvDelimiter = CsvDelimiter,
                CsvEncoding = CsvEncoding,
                CsvFirstSheetOnly = CsvFirstSheetOnly,
                AfterConverting = AfterConverting,
                AfterConvertingFolder = AfterConvertingFolder
            };
        }

        /// <summary>
        /// Every setting equal, security included, as their JSON forms compare.
        /// </summary>
        public bool isDeeplyEqualTo(ConversionDetail other)
        {
            return other != null && Newtonsoft.Json.JsonConvert.SerializeObject(this) == Newtonsoft.Json.JsonConvert.SerializeObject(other);
        }

        public T GetTiffImageCompression<T>(T defaultResult)
        {
            return GetTiffImageCompression(defaultResult, string.Empty);
        }

        /// <summary>
        /// Parses ImageCompression, optionally prefixed, as enum T without regard to case. For
        /// example, "lzw" with the prefix "Compression" is parsed as "Compressionlzw". If
        /// ImageCompression is empty but a prefix is given, the prefix alone is parsed.
        /// </summary>
        public T GetTiffImageCompression<T>(T defaultResult, string addPrefix)
        {
            string str = ImageCompression;
            if (!string.IsNullOrWhiteSpace(addPrefix))
            {
                str = addPrefix + str;
            }
            T result = defaultResult;
            if (!string.IsNullOrWhiteSpace(str))
            {
                try
                {
                    // Returns defaultResult when the text isn't a name of T or T isn't an enum
                    // type; Enum.Parse also accepts numeric text.
                    result = (T)Enum.Parse(typeof(T), str, true);
                }
                catch (Exception)
                {
                }
            }
            try
            {
                // Logging sits in its own try block so that a failure there, such as a null
                // result, never changes the returned value.
                DocConversionAction.logger.Info("t=" + typeof(T)?.ToString() + ", result: " + result.ToString());
            }
            catch (Exception)
            {
            }
            return result;
        }
    }
}
