/*
 * Sorts input files into source families (Words, PDF, Slides, Cells, Imaging, e-mail) by file
 * extension, lists the target formats each family can reach, and drives conversions. Most
 * conversion entry points forward their arguments, with this instance, through the proxy from
 * ResourceLoader.CreateProxy together with ResourceLoader.GetResourceStream.
 * TryConvertWithFreeEngine runs a retry loop around ConversionService. Failures in that loop
 * either throw or let the caller fall back. After a free-engine PDF conversion, document info and
 * encryption are applied to the output. Static state is shared by every instance and thread: the
 * family keys, the processCorrupted flag and the retry delay. Progress and outcomes go out through
 * the per-instance convUpdate callback and the static ConversionFinished and FreeEngineFailed
 * events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;
using System.Reflection;
using System.IO;
using System.Drawing;
using System.Globalization;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using ObroTra.Utils;
using ObroTra.Conversions.Engines;
using Aspose.Pdf.Facades;
using Aspose.Imaging.ImageOptions;

namespace ObroTra.BaseTools.Rules.Actions
{
    // Converts documents, presentations, spreadsheets, e-mails, images and pdf files to other formats
    [Serializable]
    public partial class DocConversionAction
    {
        // logger for actions
        public static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        private static readonly bool isMigratedRemoted = false;
        private static int _licAttempt = 0;

        [NonSerialized]
        private static readonly InternedString _origKey1;
        [NonSerialized]
        private static bool _isLicensedWords = false;
        [NonSerialized]
        private static bool _isLicensedCells = true;
        [NonSerialized]
        private static object _initializeLock = new object();
        // conversion constants
        [NonSerialized]
        public static string PDF_KEY = StringResources.Lookup(2038895230);
        [NonSerialized]
        internal static string WordsType = StringResources.Lookup(2038895262);

        [NonSerialized]
        internal static string SlidesType = StringResources.Lookup(2038895284);
        [NonSerialized]
        public static string CELLS_KEY = StringResources.Lookup(2038895314);
        [NonSerialized]
        internal static string ImagingType = StringResources.Lookup(2038895347);

        [NonSerialized]
        public static string EMAIL_KEY = StringResources.Lookup(2038895370);
        [NonSerialized]
        public static string ALL_KEY = StringResources.Lookup(2038895400);

        // Dictionary that stores custom conversions by key
        [NonSerialized]
        public static Dictionary<string, ConversionCallback> customConversions = new Dictionary<string, ConversionCallback>();

        // status texts
        public const string ConvertingInternallyStatus = "converting with the internal engine...";
        public const string ConvertingPercentStatus = "converting... {0}%";
        public const string ConvertingPageStatus = "converting... page {0} of {1}";
        public const string CancelledStatus = "cancelled";
        public const string ConvertingAgainStatus = "converting again ({0} of {1})...";

        // delay between two attempts with the free engine
        internal static TimeSpan retryDelay = TimeSpan.FromSeconds(2);

        // set once the free engine has corrupted the state of the process
        internal static volatile bool processCorrupted;

        /// <summary>
        /// Runs once per AppDomain, before any static member is first used, after the static field
        /// initializers above.
        /// </summary>
        static DocConversionAction()
        {
            _origKey1.SetString(StringResources.Lookup(2038892815));
        }

        // conversion details (such as quality, compression .etc.)
        public List<ConversionDetail> ConversionDetails { get; set; }
        // The Conversion Engine to use
        private EngineChoice _convEngine;
        /// <summary>
        /// Holds the engine recorded by the last successful conversion. TryConvertWithFreeEngine
        /// sets it to Free, and RaiseConversionFinished reports it only when there is no error.
        /// </summary>
        internal EngineChoice GetCurrentEngine()
        {
            return _convEngine;
        }

        private void SetCurrentEngine(EngineChoice value)
        {
            _convEngine = value;
        }

        // delete old file name from the disk after conversion
        public bool DeleteFileAfterConversion { get; set; }
        public bool IgnoreFailures { get; set; }

        // Cancellation flag
        public CancellationToken Cancellation  { get; set; }

        // Files which are generated / overwritten by the conversion
        private List<string> _convertedFiles;
        /// <summary>
        /// There is no public setter; the list stays null until SetConvertedFiles is called on this
        /// instance.
        /// </summary>
        public List<string> ConvertedFiles
        {
            get { return _convertedFiles; }
        }

        private void SetConvertedFiles(List<string> files)
        {
            _convertedFiles = files;
        }

        /// <summary>
        /// Receives (input file, output file, status text) updates. The retry loop in
        /// TryConvertWithFreeEngine invokes it without a null check, so that path needs a non-null
        /// handler; ProgressState uses a null-conditional call instead.
        /// </summary>
        private ConversionManager.ConversionUpdateHandler convUpdate;

        public DocConversionAction(ConversionManager.ConversionUpdateHandler convUpdate)
        {
            this.convUpdate = convUpdate;
        }

        internal static Action<string> StatusReported;

        // Groups of extensions that stand for the same format
        private static readonly string[][] arrs =
        {
            new string[] { StringResources.Lookup(2038895432), StringResources.Lookup(2038895487), StringResources.Lookup(2038895477), StringResources.Lookup(2038895467)},
            new string[] { StringResources.Lookup(2038895518), StringResources.Lookup(2038895509), },
            new string[] { StringResources.Lookup(2038895499), StringResources.Lookup(2038895550), }
        };

        // Gets the type of conversion possible for an arbitary string type T.
        public static string[] GetPossibleConversionTypesFor(string fromType)
        {
            // The checks run in order and the first match wins; Words formats are also returned
            // for the e-mail key. Enum.TryParse ignores case and accepts numeric strings too, so a
            // value like "3" matches the first enum that defines it. A null or unmatched input
            // falls through every check and yields an empty array.
            if (fromType == WordsType || fromType == EMAIL_KEY || Enum.TryParse(fromType, true, out Aspose.Words.LoadFormat _))
            {
                return GetTypesForEnum(typeof(Aspose.Words.SaveFormat)).ToArray();
            }

            if (fromType == PDF_KEY || Enum.TryParse(fromType, true, out Aspose.Pdf.LoadFormat _))
            {
                var pdfTypes = GetTypesForEnum(typeof(Aspose.Pdf.SaveFormat));
                // PDF sources get the Aspose.Pdf save formats plus four extra target names that
                // are not in that enum.
                pdfTypes.Add(StringResources.Lookup(2038895518));
                pdfTypes.Add(StringResources.Lookup(2038895432));
                pdfTypes.Add(StringResources.Lookup(2038895540));
                pdfTypes.Add(StringResources.Lookup(2038895530));
                return pdfTypes.ToArray();
            }

            if (fromType == SlidesType || Enum.TryParse(fromType, true, out Aspose.Slides.LoadFormat _))
            {
                return GetTypesForEnum(typeof(Aspose.Slides.Export.SaveFormat)).ToArray();
            }

            if (fromType == CELLS_KEY || Enum.TryParse(fromType, true, out Aspose.Cells.LoadFormat _))
            {
                return GetTypesForEnum(typeof(Aspose.Cells.SaveFormat)).ToArray();
            }

            // Image sources list every Aspose.Imaging.FileFormat name, plus one more target name
            // appended to that list.
            if (fromType == ImagingType || Enum.TryParse(fromType, true, out Aspose.Imaging.FileFormat _))
            {
                var imageTypes = GetTypesForEnum(typeof(Aspose.Imaging.FileFormat));
                imageTypes.Add(StringResources.Lookup(2038895520));
                return imageTypes.ToArray();
            }
            // Unknown list of types
            return new string[0];
        }

        // Gets all the source type keys.
        public static string[] GetAllTypes()
        {
            // ALL_KEY is not part of this list, so callers that enumerate families never query the
            // catch-all key.
            return new List<string>() { WordsType, PDF_KEY, SlidesType, CELLS_KEY, ImagingType, EMAIL_KEY }.ToArray();

        }

        // Get all anyformat types
        public static string[] GetAnyFormatTypes()
        {
            // Builds the union of targets across all six families; Distinct with OrdinalIgnoreCase
            // keeps the first spelling seen, and every spelling is already lower-case from
            // GetTypesForEnum.
            return GetAllTypes().SelectMany(e => GetPossibleConversionTypesFor(e)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        }

        // Returns whether a type be converted to the other.
        public static bool CanConvertTo(string file, string toType)
        {
            // Throws on a null file, because GetDocConversionFromFilename lower-cases it. An
            // unrecognised extension maps to ALL_KEY, which returns no targets, so the result is
            // false.
            var conv = GetDocConversionFromFilename(file);

            return GetPossibleConversionTypesFor(conv).Contains(toType, StringComparer.OrdinalIgnoreCase);
        }

        // Returns whether a file type is already in the specified format
        public static bool IsInFormat(string file, string toType)
        {
            // Path.GetExtension returns the extension with its dot, or an empty string when there
            // is none; the dot is trimmed so it compares with bare type names such as "pdf".
            var extension = (Path.GetExtension(file) ?? string.Empty).TrimStart('.');
            // A file with no extension, or an empty target, is never considered already in format.
            if (extension.Length == 0 || string.IsNullOrEmpty(toType))
            {
                return false;
            }

            // Matches either directly, e.g. "a.PDF" against "pdf", or through arrs when the
            // extension and the target sit in the same alias group.
            return string.Equals(extension, toType, StringComparison.OrdinalIgnoreCase) ||
                arrs.Any(arr => arr.Contains(extension, StringComparer.OrdinalIgnoreCase) &&
                                arr.Contains(toType, StringComparer.OrdinalIgnoreCase));
        }

        // Activates aspose
        public static void ActivateRM()
        {
            ResourceLoader.CreateProxy().fba(ResourceLoader.GetResourceStream(), StringResources.Lookup(2038895565));
        }

        // Checks whether a license was applied
        public static bool IsLiced()
        {
            // The proxy result is unboxed to bool, so the call must return a boolean or this cast
            // throws.
            return (bool)ResourceLoader.CreateProxy().bww(ResourceLoader.GetResourceStream(), StringResources.Lookup(2038895586));
        }

        // Gets the list of types for an enum.
        public static List<string> GetTypesForEnum(Type enumType)
        {
            // Enum.GetNames yields every member name of the given enum, in the enum's own order.
            var names = Enum.GetNames(enumType).ToList();
            // List.Remove deletes only the first equal entry and does nothing when the name is
            // absent, so these calls are safe on enums that lack some of these names.
            names.Remove(StringResources.Lookup(2038895574));
            names.Remove(StringResources.Lookup(2038895565));
            names.Remove(StringResources.Lookup(2038895615));
            names.Remove(StringResources.Lookup(2038895602));
            names.Remove(StringResources.Lookup(2038895586));
            // Lower-cases the names so they compare directly with lower-cased extensions and
            // user-supplied target types.
            return names.ConvertAll(x => x.ToLowerInvariant());
        }

        // Activates the license
        public static void ActivateLicense()
        {
            ResourceLoader.CreateProxy().fba(ResourceLoader.GetResourceStream(), StringResources.Lookup(2038895477));
        }

        // Gets the doc conversion type by filename.
        public static string GetDocConversionFromFilename(string filename)
        {
            // Starts from the catch-all key, so a file matching no group is reported as ALL_KEY.
            string res = ALL_KEY;
            // Lower-casing once here lets Ends compare ordinally against lower-case extensions.
            var f = filename.ToLowerInvariant();
            // These are separate if statements, not else-if. When a name matches more than one
            // group, the last matching group below decides the result.
            if (Ends(f, StringResources.Lookup(2038894714)))
            {
                res = PDF_KEY;
            }

            if (Ends(f, StringResources.Lookup(2038894705)) || Ends(f, StringResources.Lookup(2038894688)) || Ends(f, StringResources.Lookup(2038894743)) ||
                Ends(f, StringResources.Lookup(2038894730)) || Ends(f, StringResources.Lookup(2038894783)) || Ends(f, StringResources.Lookup(2038894770)))
            {
                res = CELLS_KEY;
            }

            if (Ends(f, StringResources.Lookup(2038894761)) || Ends(f, StringResources.Lookup(2038894812)) || Ends(f, StringResources.Lookup(2038894803)) ||
                Ends(f, StringResources.Lookup(2038894790)) || Ends(f, StringResources.Lookup(2038894845)) || Ends(f, StringResources.Lookup(2038894832)) ||
                Ends(f, StringResources.Lookup(2038894823)) || Ends(f, StringResources.Lookup(2038894874)) || Ends(f, StringResources.Lookup(2038894865)) ||
                Ends(f, StringResources.Lookup(2038894852)) || Ends(f, StringResources.Lookup(2038894907)) || Ends(f, StringResources.Lookup(2038894892)))
            {
                res = WordsType;
            }

            if (Ends(f, StringResources.Lookup(2038894881)) || Ends(f, StringResources.Lookup(2038894932)) || Ends(f, StringResources.Lookup(2038894923)))
            {
                res = SlidesType;
            }

            if (Ends(f, StringResources.Lookup(2038894974)) || Ends(f, StringResources.Lookup(2038894962)) || Ends(f, StringResources.Lookup(2038894953)) ||
                Ends(f, StringResources.Lookup(2038895004)) || Ends(f, StringResources.Lookup(2038894995)) || Ends(f, StringResources.Lookup(2038894982)) ||
                Ends(f, StringResources.Lookup(2038895037)) || Ends(f, StringResources.Lookup(2038895024)) || Ends(f, StringResources.Lookup(2038895015)) ||
                Ends(f, StringResources.Lookup(2038895066)) || Ends(f, StringResources.Lookup(2038895057)) || Ends(f, StringResources.Lookup(2038895045)) ||
                Ends(f, StringResources.Lookup(2038895097)) || Ends(f, StringResources.Lookup(2038895085)) || Ends(f, StringResources.Lookup(2038895073)) ||
                Ends(f, StringResources.Lookup(2038896148)) || Ends(f, StringResources.Lookup(2038896139)) || Ends(f, StringResources.Lookup(2038896190)) ||
                Ends(f, StringResources.Lookup(2038896181)) || Ends(f, StringResources.Lookup(2038896168)))
            {
                res = ImagingType;
            }

            // Logs every classification at debug level, including the catch-all result.
            logger.Debug(StringResources.Lookup(2038896223) + res + StringResources.Lookup(2038896240) + filename);
            return res;
        }

        // Gets whether the filename has a particular extension
        private static bool Ends(string filename, string extension)
        {
            // Finds the last occurrence of the looked-up separator and compares only the text from
            // there on.
            int lastBackSlash = filename.LastIndexOf(StringResources.Lookup(2038892319));
            // A name that does not contain the separator never matches any extension, so such
            // names always classify as ALL_KEY.
            if (lastBackSlash == -1)
            {
                return false;
            }
            else
            {
                // The comparison is ordinal and case-sensitive, which is why callers lower-case
                // the name first.
                return filename.Substring(lastBackSlash).EndsWith(extension, StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// Forwards to the proxy with a looked-up key, this instance and the arguments, and unboxes
        /// the result to bool.
        /// </summary>
        public bool executeDownloadAction(string filename, string name, string messageid, string partNum)
        {
            return (bool)ResourceLoader.CreateProxy().bww(ResourceLoader.GetResourceStream(), StringResources.Lookup(2047798370), this, filename, name, messageid, partNum);
        }

        // Converts the specific filename to another format based on the conversion parameters that is passed.
        public bool ConvertFile(string filename, string saveFilename, ConversionDetail conversionDetail, List<string> outputFiles = null)
        {
            // Uses the same proxy dispatch as the other conversion entry points. outputFiles may
            // be null because it is optional here.
            return (bool)ResourceLoader.CreateProxy().bww(ResourceLoader.GetResourceStream(), StringResources.Lookup(2047798458), this, filename, saveFilename, conversionDetail, outputFiles);
        }

        // Converts the specific filename to another format based on the conversion parameters that is passed.
        private bool ConvertWords(string filename, string saveFilename, ConversionDetail conversionDetail, List<string> outputFiles = null, bool DeleteFileAfterConversion = false, bool forceToAspose = false)
        {
            // Passes this instance so the proxied code can reach instance state such as
            // convUpdate, Cancellation and the current engine.
            return (bool)ResourceLoader.CreateProxy().bww(ResourceLoader.GetResourceStream(), StringResources.Lookup(2038896699), this, filename, saveFilename, conversionDetail, outputFiles, DeleteFileAfterConversion, forceToAspose);
        }

        // Event raised once a conversion finished (includes detail of the outcome)
        public static event Action<ConversionRequest> ConversionFinished;

        /// <summary>
        /// Builds a ConversionRequest that carries the engine only on success and the error text
        /// only on failure.
        /// </summary>
        private void RaiseConversionFinished(string fileName, string id, TimeSpan processTime, Exception error)
        {
            try
            {
                // With no subscribers no request object is built.
                if (ConversionFinished == null)
                {
                    return;
                }

                ConversionFinished(new ConversionRequest(fileName, id, processTime, error == null ? (EngineChoice?)GetCurrentEngine() : null, error != null ? error.ToString() : null));
            }
            catch (Exception e)
            {
                // Exceptions from subscribers are logged and swallowed so that reporting cannot
                // fail a conversion.
                logger.Warn(StringResources.Lookup(2038897396), e);
            }
        }

        // Event raised when the free engine failed to convert a file and will potentially retry with Aspose
        public static event Action<Descriptor> FreeEngineFailed;

        // Tries to convert a document using FreeEngine.
        // Returns true if the conversion was successfully performed; false if there were errors while converting and DocConversionAction
        // should go back to old behaviour,
        // throws a DocConversionException if the conversion failed definitively (timeout and the option to allow direct solution forced
        // to false)
        [System.Security.SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        private bool TryConvertWithFreeEngine(ComboKey? choice, string filename, string saveFilename, ConversionDetail conversionDetail, List<string> outputFiles)
        {
            // Returns false without trying anything when no choice is given, or when the settings
            // resolve the choice to an engine other than Free; the caller then uses its own path.
            if (!choice.HasValue || ConversionSettings.ResolveEngine(choice.Value) != EngineChoice.Free)
            {
                return false;
            }

            // Try the conversion with the free engine, falling back to aspose in case of errors

            Exception lastError = null;
            // The retry budget comes from the max-thread setting. The loop runs maxRetries + 1
            // times, so a value of 2 gives up to three attempts.
            var maxRetries = ConversionSettings.GetMaxThreads();
            int attempts = 0;
            bool outerBreak = false;

            // Once the engine has corrupted the state of the process, it is not used anymore
            if (processCorrupted)
            {
                // Sets a failure reason without making any attempt, so the failure handling after
                // the loop still has an error to report.
                lastError = new InvalidOperationException(StringResources.Lookup(2038897456));
                outerBreak = true;
            }

            // Stops early on success, when the converter reports false, or after a timeout or
            // process corruption, all of which set outerBreak or return.
            for (int i = 0; i <= maxRetries && !outerBreak; i++)
            {
                // Before every attempt except the first, it reports the retry count and waits
                // retryDelay; with the default 2 s and three attempts that is up to 4 s of
                // waiting.
                if (i > 0)
                {
                    convUpdate(filename, saveFilename, string.Format(CultureInfo.InvariantCulture, StringResources.Lookup(2038897554), i, maxRetries));
                    Thread.Sleep(retryDelay);
                }

                // Files are gathered per attempt and added to outputFiles only on success, so
                // partial output from a failed attempt is not reported.
                List<string> locallyConvertedFiles = new List<string>();

                // Counts the attempts actually made; FreeEngineFailed receives this count, not the
                // configured maximum.
                attempts++;
                try
                {
                    // A new ConversionService is created for each attempt, so no converter state
                    // carries over between retries.
                    ConversionService converter = new ConversionService(convUpdate);
                    var result = converter.ConvertByKind(choice.Value, filename, saveFilename, conversionDetail, locallyConvertedFiles);

                    // A false result returns at once without retrying and without raising
                    // FreeEngineFailed; the caller falls back.
                    if (!result)
                    {
                        convUpdate(filename, saveFilename, StringResources.Lookup(2038897581));
                        return false;
                    }

                    // Post-processing runs only for choices other than ComboKey.Free whose target
                    // type equals one looked-up type name. Metadata is skipped for XFS, but
                    // security is still applied.
                    if (choice != ComboKey.Free && string.Equals(conversionDetail.ConvertToType, StringResources.Lookup(2038895520), StringComparison.OrdinalIgnoreCase))
                    {
                        // Apply the document info and the security to the generated file
                        if (choice != ComboKey.XFS)
                        {
                            ApplyPdfMetadataToImages(saveFilename, conversionDetail);
                        }
                        ApplyPdfSecurity(saveFilename, conversionDetail);
                    }

                    // outputFiles is dereferenced here, so a successful free conversion needs a
                    // non-null list.
                    outputFiles.AddRange(locallyConvertedFiles);
                    // Records Free only after all post-processing has succeeded.
                    SetCurrentEngine(EngineChoice.Free);
                    return true;
                }
                catch (Exception e) when (e is AccessViolationException || e is SEHException)
                {
                    // The HandleProcessCorruptedStateExceptions attribute on the method lets these
                    // exceptions reach this catch on .NET Framework.
                    logger.Error(StringResources.Lookup(2038897662) + filename + StringResources.Lookup(2038896700), e);

                    // Disable any further attempts with FREE
                    processCorrupted = true;
                    // Do not retry, since the engine somehow crashed this application
                    lastError = e;
                    // Setting the static flag stops the free engine for every instance and thread,
                    // and for every later call in this process; nothing in this class resets it.
                    outerBreak = true;
                }
                catch (TimeoutException te)
                {
                    // Timeout: do not perform any retries
                    logger.Warn(StringResources.Lookup(2038896706) + filename + StringResources.Lookup(2038896826), te);
                    // A timeout ends the loop at once instead of spending the remaining attempts.
                    lastError = te;
                    outerBreak = true; // Timeout
                }
                catch (Exception e)
                {
                    // Any exception: retry if chosen (since it seems to be random)
                    logger.Warn(StringResources.Lookup(2038896803) + filename + StringResources.Lookup(2038896867) + saveFilename +
                        StringResources.Lookup(2038896918) + (i + 1).ToString() + StringResources.Lookup(2038896907) + (maxRetries + 1).ToString() + StringResources.Lookup(2038896958), e);
                    // Other exceptions are only recorded, so the loop moves to the next attempt
                    // until the budget runs out.
                    lastError = e;
                }
            }

            // This setting decides the outcome once every attempt has failed. When it is on, the
            // method returns false so the caller can fall back; when it is off, the failure is
            // thrown.
            var directSoltuion = ConversionSettings.IsEnabled();
            logger.Warn(StringResources.Lookup(2038896950) + filename + (directSoltuion ? StringResources.Lookup(2038897079) : StringResources.Lookup(2038897023)));
            try
            {
                // Subscribers get the last error's message and full text, the number of attempts
                // and the fallback decision; their exceptions are logged below and never stop this
                // method.
                FreeEngineFailed?.Invoke(new Descriptor(filename, saveFilename, lastError.Message,
                    lastError.ToString(), attempts, directSoltuion));
            }
            catch (Exception e)
            {
                logger.Warn(StringResources.Lookup(2038897110), e);
            }

            // Well it failed, let's throw an exception since this issue has to be throw back to
            // the user
            if (!directSoltuion)
            {
                // Wraps the last recorded error, so the caller sees why the final attempt failed.
                throw new DocConversionException(lastError);
            }
            else
            {
                // Reports the same status text as the early false return before handing control
                // back to the caller.
                convUpdate(filename, saveFilename, StringResources.Lookup(2038897581));
                return false;
            }
        }

        /// <summary>
        /// Without metadata in the detail there is nothing to write, so it returns before opening
        /// the file.
        /// </summary>
        private void ApplyPdfMetadataToImages(string filename, ConversionDetail conversionDetail)
        {
            if (!DetailInspector.HasMetadata(conversionDetail))
            {
                return;
            }

            // The DocumentConverter path is tried only when the Free choice resolves to the Free
            // engine. Success returns, and an exception falls through to the Aspose overload.
            if (ConversionSettings.ResolveEngine(ComboKey.Free) == EngineChoice.Free)
            {
                try
                {
                    DocumentConverter.ApplyInfoToPdfFile(filename, conversionDetail);
                    return;
                }
                catch (Exception ex)
                {
                    logger.Warn(StringResources.Lookup(2038898185) + filename + StringResources.Lookup(2038898242), ex);

                    // Let Aspose apply the info if it fails.
                }
            }

            // Passing false makes the overload skip page-range trimming and write only the
            // document info.
            ApplyPdfMetadataToImages(filename, conversionDetail, false);
        }

        /// <summary>
        /// Forwards the image and this instance through the proxy with an empty key; nothing is
        /// returned.
        /// </summary>
        private void HandleImage(Aspose.Imaging.Image image)
        {
            ResourceLoader.CreateProxy().fba(ResourceLoader.GetResourceStream(), "", this, image);
        }

        /// <summary>
        /// Forwards the conversion through the proxy with an empty key and unboxes the result to
        /// bool.
        /// </summary>
        private bool ConvertImage(string filename, string saveFilename, ConversionDetail conversionDetail)
        {
            return (bool)ResourceLoader.CreateProxy().bww(ResourceLoader.GetResourceStream(), "", this, filename, saveFilename, conversionDetail);
        }

        // Creates the Aspose.Imaging save options for the requested type
        internal static Aspose.Imaging.ImageOptionsBase CreateImageOptions(ConversionDetail conversionDetail)
        {
            // A null target becomes an empty string, so it cannot throw here; the lower-casing
            // lets one comparison per name cover any casing.
            string type = (conversionDetail.ConvertToType ?? string.Empty).ToLowerInvariant();

            if (type == StringResources.Lookup(2038895432) || type == StringResources.Lookup(2038895487))
            {
                // A quality of zero or below means the default of 100. Any value is then clamped
                // to 1..100, so 150 gives 100, 50 stays 50 and -5 gives 100.
                int quality = conversionDetail.ImageQuality > 0 ? conversionDetail.ImageQuality : 100;
                return new JpegOptions() { Quality = Math.Max(1, Math.Min(100, quality)) };
            }

            if (type == StringResources.Lookup(2038895540))
            {
                return new PngOptions();
            }

            if (type == StringResources.Lookup(2038897892))
            {
                return new BmpOptions();
            }

            if (type == StringResources.Lookup(2038897946))
            {
                return new GifOptions();
            }

            if (type == StringResources.Lookup(2038897860))
            {
                return new WebPOptions();
            }

            if (type == StringResources.Lookup(2038897960))
            {
                return new Jpeg2000Options() { Codec = Aspose.Imaging.FileFormats.Jpeg2000.Jpeg2000Codec.Jp2 };
            }

            if (type == StringResources.Lookup(2038897902))
            {
                return new PsdOptions();
            }

            if (type == StringResources.Lookup(2038897936))
            {
                return new TgaOptions();
            }

            if (type == StringResources.Lookup(2038897926))
            {
                return new SvgOptions();
            }

            if (type == StringResources.Lookup(2038897915))
            {
                return new ApngOptions();
            }

            if (type == StringResources.Lookup(2038898011))
            {
                return new DicomOptions();
            }

            if (type == StringResources.Lookup(2038897980))
            {
                return new EmfOptions();
            }

            if (type == StringResources.Lookup(2038897970))
            {
                return new WmfOptions();
            }

            if (type == StringResources.Lookup(2038897999))
            {
                return new Html5CanvasOptions();
            }

            // Callers get null for any type not listed above and must handle it.
            return null;
        }

        /// <summary>
        /// Uses the same empty-key proxy dispatch, passing this instance, the arguments and the
        /// flag.
        /// </summary>
        private bool ConvertPresentation(string filename, string saveFilename, ConversionDetail conversionDetail, bool flag)
        {
            return (bool)ResourceLoader.CreateProxy().bww(ResourceLoader.GetResourceStream(), "", this, filename, saveFilename, conversionDetail, flag);
        }

        private bool ConvertSpreadsheet(string filename, string saveFilename, ConversionDetail conversionDetail, bool flag)
        {
            return (bool)ResourceLoader.CreateProxy().bww(ResourceLoader.GetResourceStream(), "", this, filename, saveFilename, conversionDetail, flag);
        }

        // Gets the angle in degrees for the given sides
        private int GetAngle(float opposite, float adjacent)
        {
            // Converting to double makes the division follow IEEE rules: a zero adjacent side with
            // a positive opposite side gives +Infinity, and Atan of that is 90 degrees.
            double y = Convert.ToDouble(opposite);
            double x = Convert.ToDouble(adjacent);
            // Converts radians to degrees and rounds with Convert.ToInt32, which rounds halves to
            // even. Sides of 1 and 1 give 45, and the result stays within -90..90. Both sides zero
            // produce NaN, and Convert.ToInt32 throws OverflowException on NaN.
            return Convert.ToInt32(Math.Atan(y / x) * 180d / Math.PI);
        }

        /// <summary>
        /// Static, so no instance is passed; the proxy result is cast to System.Drawing.Image.
        /// </summary>
        private static System.Drawing.Image ResizeImage(System.Drawing.Image image, int width, int height)
        {
            return (System.Drawing.Image)ResourceLoader.CreateProxy().bww(ResourceLoader.GetResourceStream(), "", image, width, height);
        }

        /// <summary>
        /// Opens the PDF, optionally trims its pages to the requested range, writes the document
        /// info and saves over the same path.
        /// </summary>
        private void ApplyPdfMetadataToImages(string filename, ConversionDetail conversionDetail, bool final)
        {
            // Only a final pass parses a page range, so the non-final call from the two-argument
            // overload never removes pages.
            var pageRange = final ? PageRange.ParseDetail(conversionDetail) : null;
            if (pageRange == null && !DetailInspector.HasMetadata(conversionDetail))
            {
                return;
            }

            // The document is disposed in finally, so the file is released even when trimming or
            // saving throws.
            var pdf = new Aspose.Pdf.Document(filename);
            try
            {
                if (pageRange != null)
                {
                    // Pages are trimmed before the info is written, and both happen before the
                    // single save.
                    SetImageExifInfo(pdf, pageRange);
                }
                SetPdfInfo(pdf, conversionDetail);

                pdf.Save(filename);
            }
            finally
            {
                pdf.Dispose();
            }
        }

        /// <summary>
        /// Returns the pages of the range that exist in a document of pageCount pages. It throws
        /// InvalidDataException when none exist, for example a range starting at 8 in a 5-page
        /// file.
        /// </summary>
        private static List<int> CheckEmpty(PageRange range, int pageCount)
        {
            var indices = range.GetPages(pageCount);
            if (indices.Count == 0)
            {
                // The message includes the range text and page count, and adds a plural suffix
                // unless the count is exactly 1.
                throw new InvalidDataException(StringResources.Lookup(2038898277) +
                                               (range == null ? string.Empty : range.ToString()) + StringResources.Lookup(2038898310) +
                                               pageCount + StringResources.Lookup(2038898394) +
                                               (pageCount == 1 ? string.Empty : StringResources.Lookup(2038898382)));
            }

            return indices;
        }

        // Removes the pages that are not in the given range
        private static void SetImageExifInfo(Aspose.Pdf.Document pdf, PageRange range)
        {
            // Validates first, so a range selecting nothing throws before any page is deleted
            // rather than leaving an empty document.
            CheckEmpty(range, pdf.Pages.Count);
            // Aspose.Pdf page indices are 1-based. Deleting from the last page down keeps the
            // indices of pages not yet checked valid: with 5 pages and range 2-3, pages 5, 4 and 1
            // are deleted.
            for (int i = pdf.Pages.Count; i >= 1; i--)
            {
                if (!range.Contains(i))
                {
                    pdf.Pages.Delete(i);
                }
            }
        }

        /// <summary>
        /// Only non-blank values overwrite fields, so a blank title, author, subject or keywords
        /// keeps whatever the PDF already holds.
        /// </summary>
        private static void SetPdfInfo(Aspose.Pdf.Document pdf, ConversionDetail pdfInfo)
        {
            if (!string.IsNullOrWhiteSpace(pdfInfo.PdfTitle))
            {
                pdf.Info.Title = pdfInfo.PdfTitle;
            }

            if (!string.IsNullOrWhiteSpace(pdfInfo.PdfAuthor))
            {
                pdf.Info.Author = pdfInfo.PdfAuthor;
            }

            if (!string.IsNullOrWhiteSpace(pdfInfo.PdfSubject))
            {
                pdf.Info.Subject = pdfInfo.PdfSubject;
            }

            if (!string.IsNullOrWhiteSpace(pdfInfo.PdfKeywords))
            {
                pdf.Info.Keywords = pdfInfo.PdfKeywords;
            }
        }

        private void ApplyPdfSecurity(string filename, ConversionDetail conversionDetail)
        {
            // Does nothing unless a PdfSecurity object exists and has encryption enabled.
            if (conversionDetail.PdfSecurity == null || !conversionDetail.PdfSecurity.EncryptionEnabled)
            {
                return;
            }

            if (ConversionSettings.ResolveEngine(ComboKey.Free) == EngineChoice.Free)
            {
                try
                {
                    // A false return from the free encryptor is treated like an exception:
                    // execution continues to the Aspose path below.
                    if (DocumentConverter.EncryptPdfFile(filename, conversionDetail))
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    logger.Warn(StringResources.Lookup(2038898374) + filename + StringResources.Lookup(2038898448), ex);

                    // Continue the execution of this method, let Aspose to apply the encryption if it fails.
                }
            }

            // Encrypts in place by passing the same path as input and output, with isForEncryption
            // set and no output list.
            ConvertPdf(filename, filename, conversionDetail, true, null);
        }

        // Removes digital signatures from the PDF
        private static Aspose.Pdf.Document RemoveSignatures(Aspose.Pdf.Document document)
        {
            // Starts from the input document, so on any failure the caller gets the original
            // document back unchanged.
            var result = document;
            string tempFilePath = null;

            // This method may fail under some circumstances because a bug in Aspose.PDF;
            // however we just log the error and continue without removing them.
            try
            {
                // Binds the signature facade to the document, removes every signature found by
                // name, then saves the result to a temporary file.
                using (var signature = new PdfFileSignature())
                {
                    signature.BindPdf(document);
                    var names = signature.GetSignNames();
                    for (int i = 0; i < names.Count; i++)
                    {
                        signature.RemoveSignature(names[i]);
                    }

                    tempFilePath = Path.GetTempFileName();
                    signature.Save(tempFilePath);

                    // On success a new Document is loaded from the temporary file and returned
                    // instead of the input.
                    result = new Aspose.Pdf.Document(tempFilePath);
                }
            }
            catch (Exception ex)
            {
                logger.Warn(StringResources.Lookup(2038899268), ex);
            }
            finally
            {
                // Deletes the temporary file on every path; when nothing was created the path is
                // still null.
                FileHelper.SilentlyDeleteFile(tempFilePath);
            }

            return result;
        }

        /// <summary>
        /// Sends the document through the proxy and casts the result back to an
        /// Aspose.Pdf.Document.
        /// </summary>
        private Aspose.Pdf.Document PreparePdf(Aspose.Pdf.Document document)
        {
            return (Aspose.Pdf.Document)ResourceLoader.CreateProxy().bww(ResourceLoader.GetResourceStream(), "", this, document);
        }

        // Converts the specific filename to another format based on the conversion parameters that is passed.
        public bool ConvertPdf(string filename, string saveFilename, ConversionDetail conversionDetail, bool isForEncryption, List<string> outputFiles = null)
        {
            // Both ApplyPdfSecurity and external callers use this entry point; isForEncryption
            // tells the proxied code that the call is an in-place encryption pass.
            return (bool)ResourceLoader.CreateProxy().bww(ResourceLoader.GetResourceStream(), StringResources.Lookup(2038898370), this, filename, saveFilename, conversionDetail, isForEncryption, outputFiles);
        }

        /// <summary>
        /// Static and returns nothing; the document is passed on through the proxy with an empty
        /// key.
        /// </summary>
        private static void ProcessPdf(Aspose.Pdf.Document document)
        {
            ResourceLoader.CreateProxy().fba(ResourceLoader.GetResourceStream(), "", document);
        }

        // Converts the e-mail message to the output file.
        public static bool ConvertEml(Aspose.Email.MailMessage message, string outputFile)
        {
            // Static, so only the message and output path are passed, not this instance.
            return (bool)ResourceLoader.CreateProxy().bww(ResourceLoader.GetResourceStream(), StringResources.Lookup(2038899489), message, outputFile);
        }

        // Gets the save options for the aspose pdf conversion
        private Aspose.Pdf.SaveOptions GetSaveOptions(Aspose.Pdf.SaveFormat desiredConversion, string file, string jobId)
        {
            // Only DocX, Doc and Pptx get explicit options, each with its own progress handler;
            // every other format returns null.
            switch (desiredConversion)
            {
                case Aspose.Pdf.SaveFormat.DocX:
                    return new Aspose.Pdf.DocSaveOptions() { Format = Aspose.Pdf.DocSaveOptions.DocFormat.DocX, CustomProgressHandler = CreateCustomProgressHandler(file, jobId) };
                case Aspose.Pdf.SaveFormat.Doc:
                    return new Aspose.Pdf.DocSaveOptions() { Format = Aspose.Pdf.DocSaveOptions.DocFormat.Doc, CustomProgressHandler = CreateCustomProgressHandler(file, jobId) };
                case Aspose.Pdf.SaveFormat.Pptx:
                    return new Aspose.Pdf.PptxSaveOptions() { CustomProgressHandler = CreateCustomProgressHandler(file, jobId) };
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds a fresh ProgressState for each call, so every save keeps its own last message and
        /// cancellation flag. The job id is stored as the output name passed to convUpdate.
        /// </summary>
        private Aspose.Pdf.UnifiedSaveOptions.ConversionProgressEventHandler CreateCustomProgressHandler(string file, string jobId)
        {
            var state = new ProgressState() { Owner = this, inputFile = file, outputFile = jobId, lastMessage = string.Empty, isCancelled = false };
            return new Aspose.Pdf.UnifiedSaveOptions.ConversionProgressEventHandler(state.HandleProgress);
        }

        // Creates a bitmap from the given stream
        private static Bitmap LoadBitmap(Stream imageStream, string forFile)
        {
            // System.Drawing reports unreadable or unsupported image data as an ArgumentException
            // with the text "Parameter is not valid".
            try
            {
                return new Bitmap(imageStream);
            }
            catch (System.ArgumentException cause) // "Parameter is not valid"
            {
                // Upper-cases the extension for the message; an empty extension is replaced by a
                // looked-up fallback word.
                var extension = Path.GetExtension(forFile).TrimStart('.').ToUpperInvariant();
                throw new InvalidDataException(StringResources.Lookup(2038898742)
                                               + Path.GetFileName(forFile) + StringResources.Lookup(2038898723) +
                                               (extension.Length > 0 ? extension : StringResources.Lookup(2038898798)) + StringResources.Lookup(2038898844), cause);
            }
        }

        // Deletes the file from the directory.
        private void DeleteFile(string filename)
        {
            // A missing file is skipped silently; the warning is logged only when something is
            // about to be deleted.
            if (File.Exists(filename))
            {
                logger.Warn(StringResources.Lookup(2038898830) + filename);
                try
                {
                    File.Delete(filename);
                }
                catch (Exception ex)
                {
                    // Delete failures, such as a locked file, are logged rather than thrown, so
                    // cleanup never fails the caller.
                    logger.Error(StringResources.Lookup(2038898907) + filename, ex);
                }
            }
        }

        // State of the progress reporting of a single conversion
        private sealed partial class ProgressState
        {
            /// <summary>
            /// Points back to the action whose Cancellation token and convUpdate callback this
            /// state reads.
            /// </summary>
            public DocConversionAction Owner;
            public bool isCancelled;
            public string lastMessage;
            public string inputFile;
            public string outputFile;

            // Reports the engine's progress once per change of message, and a requested
            // cancellation once.
            public void HandleProgress(object eventInfo)
            {
                // Once cancellation has been reported, every later progress event is ignored.
                if (isCancelled)
                {
                    return;
                }
                // The event argument is not read. The message is always the generic
                // internal-engine text, so reports show activity rather than a percentage.
                string message = ConvertingInternallyStatus;
                // This only reports a requested cancellation; it does not stop the engine's
                // conversion itself.
                if (Owner.Cancellation.IsCancellationRequested)
                {
                    isCancelled = true;
                    message = CancelledStatus;
                }
                // Repeated events with the same message are suppressed. The first event sends
                // "converting with the internal engine...", and the next report is "cancelled",
                // sent once if cancellation is requested.
                if (message != lastMessage)
                {
                    lastMessage = message;
                    Owner.convUpdate?.Invoke(inputFile, outputFile, message);
                }
            }
        }

        // A delegate that defines a custom conversion.
        public delegate void ConversionCallback(object o, DocConversionAction e);
    }
}
