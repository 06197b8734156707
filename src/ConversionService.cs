/*
 * Routes a conversion request by input kind to a per-kind method. Each method either hands the
 * file on unchanged when it is already in the target format, uses a built-in converter (Excel/CSV,
 * PDF text or page images, image saving), or runs LibreOffice in a throwaway temp workspace and
 * moves the results to the requested output path. Three static maps turn a lowercased target type
 * into a LibreOffice output format string. decorateForPdf and createParam build per-request
 * variants without changing those shared maps. E-mail input is first extracted to a body with
 * MsgReader and cleaned, then sent down the same LibreOffice path. Every method reports start and
 * completion through the optional update handler, and unsupported cases are logged and return
 * false rather than throwing.
 */
using ObroTra.BaseTools.Rules.Actions;
using ObroTra.Conversions.Engines;
using log4net;
using MsgReader;
using MsgReader.Outlook;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

internal sealed partial class ConversionService
{
	/// <summary>
	/// Optional; reportProgress does nothing when it is null, so the service also works without a
	/// listener.
	/// </summary>
	private readonly ObroTra.ConversionManager.ConversionUpdateHandler _updateHandler;
	/// <summary>
	/// Static hook shared by all instances; when it returns a non-null exception for a kind and
	/// input file, ConvertByKind throws it before any conversion starts.
	/// </summary>
	internal static Func<ComboKey, string, Exception> exceptionFactory;
	public ConversionService(ObroTra.ConversionManager.ConversionUpdateHandler updateHandler)
	{
		_updateHandler = updateHandler;
	}
	private static readonly ILog s_log = LogManager.GetLogger(typeof(ConversionService));
	/// <summary>
	/// Target type to output format for documents, e-mail and the LibreOffice step of convertPdf.
	/// The entry under the key that decorateForPdf checks also serves as the default render format
	/// for image targets.
	/// </summary>
	internal static readonly Dictionary<string, string> PrimaryConversionMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
	{
		{ StringResources.Lookup(2038895520), StringResources.Lookup(2038910144) },
		{ StringResources.Lookup(2038910180), StringResources.Lookup(2038910235) },
		{ StringResources.Lookup(2038910271), StringResources.Lookup(2038910258) },
		{ StringResources.Lookup(2038910290), StringResources.Lookup(2038910281) },
		{ StringResources.Lookup(2038910306), StringResources.Lookup(2038910360) },
		{ StringResources.Lookup(2038910341), StringResources.Lookup(2038910395) },
		{ StringResources.Lookup(2038910428), StringResources.Lookup(2038910418) },
		{ StringResources.Lookup(2038910457), StringResources.Lookup(2038910447) },
		{ StringResources.Lookup(2038911517), StringResources.Lookup(2038911507) },
		{ StringResources.Lookup(2038895499), StringResources.Lookup(2038911542) },
		{ StringResources.Lookup(2038911579), StringResources.Lookup(2038911566) },
		{ StringResources.Lookup(2038898063), StringResources.Lookup(2038911614) },
		{ StringResources.Lookup(2038895530), StringResources.Lookup(2038911614) },
		{ StringResources.Lookup(2038911584), StringResources.Lookup(2038911637) }
	};
	/// <summary>
	/// Used by convertSpreadsheet; the entries built with createParam are defaults that
	/// convertSpreadsheet replaces per request with the configured delimiter and first-sheet flag.
	/// </summary>
	internal static readonly Dictionary<string, string> SecondaryConversionMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
	{
		{ StringResources.Lookup(2038895520), StringResources.Lookup(2038911672) },
		{ StringResources.Lookup(2038907233), StringResources.Lookup(2038911710) },
		{ StringResources.Lookup(2038911740), StringResources.Lookup(2038911731) },
		{ StringResources.Lookup(2038911757), StringResources.Lookup(2038911744) },
		{ StringResources.Lookup(2038911831), StringResources.Lookup(2038911811) },
		{ StringResources.Lookup(2038911853), StringResources.Lookup(2038911811) },
		{ StringResources.Lookup(2038911843), StringResources.Lookup(2038911897) },
		{ StringResources.Lookup(2038911881), StringResources.Lookup(2038911935) },
		{ StringResources.Lookup(2038911908), StringResources.Lookup(2038911963) },
		{ StringResources.Lookup(2038895499), StringResources.Lookup(2038911980) },
		{ StringResources.Lookup(2038910995), StringResources.Lookup(2038910985) },
		{ StringResources.Lookup(2038911035), StringResources.Lookup(2038911025) },
		{ StringResources.Lookup(2038907079), createParam(',', false) },
		{ StringResources.Lookup(2038898063), createParam(',', false) },
		{ StringResources.Lookup(2038911057), createParam('\t', false) }
	};
	/// <summary>
	/// Used by convertPresentation, including its default entry for the intermediate file on its
	/// text path.
	/// </summary>
	internal static readonly Dictionary<string, string> SpreadsheetConversionMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
	{
		{ StringResources.Lookup(2038895520), StringResources.Lookup(2038911100) },
		{ StringResources.Lookup(2038911073), StringResources.Lookup(2038911124) },
		{ StringResources.Lookup(2038911146), StringResources.Lookup(2038911137) },
		{ StringResources.Lookup(2038911219), StringResources.Lookup(2038911206) },
		{ StringResources.Lookup(2038911285), StringResources.Lookup(2038911272) },
		{ StringResources.Lookup(2038911351), StringResources.Lookup(2038911341) },
		{ StringResources.Lookup(2038911376), StringResources.Lookup(2038911366) },
		{ StringResources.Lookup(2038911394), StringResources.Lookup(2038911448) },
		{ StringResources.Lookup(2038911479), StringResources.Lookup(2038911469) },
		{ StringResources.Lookup(2038912536), StringResources.Lookup(2038912526) },
		{ StringResources.Lookup(2038912562), StringResources.Lookup(2038912553) }
	};
	/// <summary>
	/// Contains compares ordinally, so entries must match the lowercased Path.GetExtension form,
	/// dot included.
	/// </summary>
	private static readonly string[] s_documentExtensions = new string[]
	{
		StringResources.Lookup(2038894761),
		StringResources.Lookup(2038912635),
		StringResources.Lookup(2038912623),
		StringResources.Lookup(2038894812),
		StringResources.Lookup(2038912611),
		StringResources.Lookup(2038912663),
		StringResources.Lookup(2038894823),
		StringResources.Lookup(2038894874),
		StringResources.Lookup(2038894865),
		StringResources.Lookup(2038912651),
		StringResources.Lookup(2038894845),
		StringResources.Lookup(2038894832),
		StringResources.Lookup(2038912703),
		StringResources.Lookup(2038894907),
		StringResources.Lookup(2038912691)
	};

	/// <summary>
	/// Appends option markers to a format string. With a null range and fitToPage false the text
	/// comes back unchanged. Otherwise the range part and/or fit part are joined with a separator
	/// and wrapped between an opening and a closing constant, e.g. both options give text + open +
	/// rangePart + sep + fitPart + close.
	/// </summary>
	private static string decorateAdditionalReportText(string text, PageRange range, bool fitToPage)
	{
		var patterns = new List<string>();

		if (range != null)
		{
			patterns.Add(StringResources.Lookup(2038912678) + range.ToString() + StringResources.Lookup(2038912763));
		}

		if (fitToPage)
		{
			patterns.Add(StringResources.Lookup(2038912752));
		}

		if (patterns.Count == 0)
		{
			return text;
		}

		return text + StringResources.Lookup(2038912823) + String.Join(StringResources.Lookup(2038912812), patterns) + StringResources.Lookup(2038912804);
	}

	private static Dictionary<string, string> decorateForPdf(Dictionary<string, string> mainConversions, string outputFormatName, ConversionDetail conversionDetail, bool fitToPage)
	{
		var pageRange = PageRange.ParseDetail(conversionDetail);

		// Only the entry under this one key is ever decorated, and only when a page range or
		// fit-to-page applies; every other case returns the shared map itself.
		if (outputFormatName != StringResources.Lookup(2038895520) || (pageRange == null && !fitToPage))
		{
			return mainConversions;
		}

		// Copy so the static map is never modified and a decorated entry cannot leak into later
		// conversions.
		var result = new Dictionary<string, string>(mainConversions, StringComparer.OrdinalIgnoreCase);
		result[StringResources.Lookup(2038895520)] = decorateAdditionalReportText(mainConversions[StringResources.Lookup(2038895520)], pageRange, fitToPage);
		return result;
	}

	private static string createParam(char separator, bool firstSheetOnly)
	{
		// The separator goes in as its character code, e.g. ',' gives 44 and '\t' gives 9,
		// followed by one of two suffixes chosen by firstSheetOnly.
		return StringResources.Lookup(2038912860) + ((int) separator) + StringResources.Lookup(2038912887) + (firstSheetOnly ? StringResources.Lookup(2038912956) : StringResources.Lookup(2038912903));
	}
	public bool ConvertByKind(ComboKey kind, string inputFile, string outputFile, ConversionDetail conversionDetail, List<String> conversions)
	{
		// Lowercased once here so every later comparison against the constants and maps sees one
		// form; null becomes empty instead of throwing.
		string convertTypeLower = (conversionDetail.ConvertToType ?? string.Empty).ToLowerInvariant();

		// With no factory set there is no rejection.
		var rejection = exceptionFactory?.Invoke(kind, inputFile);

		if (rejection != null)
		{
			throw rejection;
		}

		switch (kind)
		{
			case ComboKey.Words:
				return convertDocument(inputFile, outputFile, convertTypeLower, conversionDetail, conversions);
			case ComboKey.Cells:
				return convertSpreadsheet(inputFile, outputFile, convertTypeLower, conversionDetail, conversions);
			case ComboKey.Slides:
				return convertPresentation(inputFile, outputFile, convertTypeLower, conversionDetail, conversions);
			case ComboKey.Pdf:
				return convertPdf(inputFile, outputFile, convertTypeLower, conversionDetail, conversions);
			case ComboKey.Imaging:
				return convertImage(inputFile, outputFile, convertTypeLower, conversionDetail);
			case ComboKey.Email:
				return convertEmail(inputFile, outputFile, convertTypeLower, conversionDetail, conversions);

			// Kinds without a handler return false without logging.
			default:
				return false;
		}
	}

	private bool convertDocument(string inputFile, string outputFile, string convertTypeLower, ConversionDetail conversionDetail, List<String> conversions)
	{
		// Already in the target format: the file goes to ReplaceTarget instead of being converted.
		if (DocConversionAction.IsInFormat(inputFile, convertTypeLower))
		{
			return conversionDone(inputFile, outputFile, convertTypeLower);
		}

		var inputExtension = Path.GetExtension(inputFile).ToLowerInvariant();

		if (!s_documentExtensions.Contains(inputExtension))
		{
			return logConversionNotDone(inputFile, convertTypeLower, StringResources.Lookup(2038912948) + inputExtension + StringResources.Lookup(2038912978));
		}

		// Three extensions get an explicit LibreOffice input filter, the same constant
		// convertEmail uses for the extracted body; other extensions pass null.
		var inputFilter = (inputExtension == StringResources.Lookup(2038894832) || inputExtension == StringResources.Lookup(2038912703) || inputExtension == StringResources.Lookup(2038894907)) ? StringResources.Lookup(2038912967) : null;

		// One target type gets a combined output and all others separate ones;
		// convertWithLibreOffice uses this mode only for image targets, which go through
		// WriteConvertedFiles.
		var outputMode = convertTypeLower == StringResources.Lookup(2038897892) ? OutputMode.Combined : OutputMode.Separate;

		// The undecorated default entry is passed separately, so image targets render with it
		// while other targets use the possibly decorated map.
		return convertWithLibreOffice(inputFile, outputFile, convertTypeLower,
					  decorateForPdf(PrimaryConversionMap, convertTypeLower, conversionDetail, false),
					  PrimaryConversionMap[StringResources.Lookup(2038895520)],
					  inputFilter,
					  outputMode,
					  conversions, conversionDetail);
	}

	private bool convertSpreadsheet(string inputFile, string outputFile, string convertTypeLower, ConversionDetail conversionDetail, List<String> conversions)
	{
		// This flag only produces a log entry; this method applies no autofit.
		if (conversionDetail.CellsAutofitRowsColumns)
		{
			s_log.Info(StringResources.Lookup(2038913007) + inputFile);
		}

		if (DocConversionAction.IsInFormat(inputFile, convertTypeLower))
		{
			return conversionDone(inputFile, outputFile, convertTypeLower);
		}

		// Two target types count as delimited: they get the configured delimiter and CsvSettings
		// post-processing, while the third createParam target always uses a tab.
		var isDelimited = convertTypeLower == StringResources.Lookup(2038907079) || convertTypeLower == StringResources.Lookup(2038898063);

		// The built-in converter is tried first. When it applies, a non-delimited target gets a
		// tab delimiter, and every file it produces is added to conversions.
		if (ExcelConverter.IsSupportedExtension(inputFile, convertTypeLower))
		{
			reportProgress(inputFile, outputFile, StringResources.Lookup(2038896543));
			List<string> csvFiles = ExcelConverter.ExcelToCsvFiles(inputFile, outputFile, isDelimited ? CsvSettings.GetDelimiterChar(conversionDetail) : '\t', conversionDetail.CsvFirstSheetOnly);
			if (isDelimited)
			{
				foreach (string csvFile in csvFiles)
				{
					CsvSettings.ConvertFile(csvFile, conversionDetail);
				}
			}
			conversions?.AddRange(csvFiles);
			reportProgress(inputFile, outputFile, StringResources.Lookup(2038898500));
			return true;
		}

		// CSV input goes through CsvToXlsx and adds nothing to conversions.
		if (ExcelConverter.IsCsvFile(inputFile, convertTypeLower))
		{
			reportProgress(inputFile, outputFile, StringResources.Lookup(2038896543));
			ExcelConverter.CsvToXlsx(inputFile, outputFile);
			reportProgress(inputFile, outputFile, StringResources.Lookup(2038898500));
			return true;
		}

		var formats = decorateForPdf(SecondaryConversionMap, convertTypeLower, conversionDetail, conversionDetail.PdfFitToPage);

		if (isDelimited || convertTypeLower == StringResources.Lookup(2038911057))
		{
			// Replaces the map's default parameter for this target with this request's delimiter
			// and first-sheet flag, in a copy so the static map stays unchanged.
			formats = new Dictionary<string, string>(formats, StringComparer.OrdinalIgnoreCase)
			{
				[convertTypeLower] = createParam(isDelimited ? CsvSettings.GetDelimiterChar(conversionDetail) : '\t', conversionDetail.CsvFirstSheetOnly)
			};
		}

		// Collected locally first so the CSV post-processing runs over exactly this call's files,
		// even when the caller passed null for conversions.
		var outputFiles = new List<string>();
		var converted = convertWithLibreOffice(inputFile, outputFile, convertTypeLower, formats, SecondaryConversionMap[StringResources.Lookup(2038895520)], null, OutputMode.Combined, outputFiles, conversionDetail);

		// When convertWithLibreOffice returns false it has added nothing, so only a successful run
		// can reach post-processing.
		if (converted && isDelimited)
		{
			foreach (string csvFile in outputFiles)
			{
				CsvSettings.ConvertFile(csvFile, conversionDetail);
			}
		}

		conversions?.AddRange(outputFiles);
		return converted;
	}

	private bool convertPresentation(string inputFile, string outputFile, string convertTypeLower, ConversionDetail conversionDetail, List<String> conversions)
	{
		if (DocConversionAction.IsInFormat(inputFile, convertTypeLower))
		{
			return conversionDone(inputFile, outputFile, convertTypeLower);
		}

		// For this target LibreOffice renders the presentation to one intermediate file using the
		// SpreadsheetConversionMap default format, and the text extracted from that file is
		// written to outputFile.
		if (convertTypeLower == StringResources.Lookup(2038898063))
		{
			if (LibreOffice.Find() == null)
			{
				return logConversionNotDone(inputFile, convertTypeLower, StringResources.Lookup(2038912038));
			}

			using (var workspace = new TempWorkspace())
			{
				reportProgress(inputFile, outputFile, StringResources.Lookup(2038896543));
				// Single throws if LibreOffice produced zero or several files, so that case ends
				// in an exception rather than false.
				string pdfFile = runLibreOffice(workspace, inputFile, SpreadsheetConversionMap[StringResources.Lookup(2038895520)], null).Single();
				writeText(outputFile, DocumentConverter.ExtractText(pdfFile, null, null));
				reportProgress(inputFile, outputFile, StringResources.Lookup(2038898500));
			}
			return true;
		}

		// This target is refused outright with a logged reason.
		if (convertTypeLower == StringResources.Lookup(2038897946))
		{
			return logConversionNotDone(inputFile, convertTypeLower, StringResources.Lookup(2038912068));
		}

		return convertWithLibreOffice(inputFile, outputFile, convertTypeLower,
					  decorateForPdf(SpreadsheetConversionMap, convertTypeLower, conversionDetail, false),
					  SpreadsheetConversionMap[StringResources.Lookup(2038895520)],
					  null, OutputMode.Combined, conversions, conversionDetail);
	}

	private bool conversionDone(string inputFile, string outputFile, string convertTypeLower)
	{
		reportProgress(inputFile, outputFile, StringResources.Lookup(2038896543));
		// Progress is reported around ReplaceTarget just as for a real conversion, so listeners
		// always see a start/done pair.
		PathUtil.ReplaceTarget(inputFile, outputFile, convertTypeLower);
		reportProgress(inputFile, outputFile, StringResources.Lookup(2038898500));
		return true;
	}

	private bool convertWithLibreOffice(string inputFile, string outputFile, string convertTypeLower,
		Dictionary<string, string> formats, string defaultOutputFormat, string inputFilter,
		OutputMode outputMode, List<String> conversions, ConversionDetail conversionDetail)
	{
		// Owner and InputPath are filled before state.OnConverted is handed to WriteConvertedFiles
		// as its callback.
		var state = new ConverterState();
		state.Owner = this;
		state.InputPath = inputFile;

		// Image targets skip the map lookup and render with defaultOutputFormat;
		// WriteConvertedFiles then turns that single result into the requested image output.
		var isImageOutput = ImageFrameReader.IsSupportedFormat(convertTypeLower);

		string outputFormatName;
		if (isImageOutput)
		{
			outputFormatName = defaultOutputFormat;
		}
		else if (!formats.TryGetValue(convertTypeLower, out outputFormatName))
		{
			return logConversionNotDone(state.InputPath, convertTypeLower, StringResources.Lookup(2038912149));
		}

		if (LibreOffice.Find() == null)
		{
			return logConversionNotDone(state.InputPath, convertTypeLower, StringResources.Lookup(2038912038));
		}

		// Dispose deletes the workspace folder recursively, so every result has to be written or
		// moved out inside this block.
		using (var workspace = new TempWorkspace())
		{
			reportProgress(state.InputPath, outputFile, StringResources.Lookup(2038896543));

			var outputFiles = runLibreOffice(workspace, state.InputPath, outputFormatName, inputFilter);

			if (isImageOutput)
			{
				DocumentConverter.WriteConvertedFiles(outputFiles.Single(), null, convertTypeLower, outputFile, conversionDetail, outputMode, conversions, state.OnConverted, null);
				return true;
			}

			outputAndSplit(outputFiles, outputFormatName, outputFile, conversions);
			reportProgress(state.InputPath, outputFile, StringResources.Lookup(2038898500));
		}
		return true;
	}

	private static string[] runLibreOffice(TempWorkspace workspace, string inputFile, string outputFormatName, string inputFilter)
	{
		return LibreOffice.Convert(workspace.GetPath(inputFile), outputFormatName, inputFilter, workspace.GetDirectory());
	}

	private static void outputAndSplit(string[] outputFiles, string outputFormatName, string outputFile, List<String> conversions)
	{
		var outputState = new OutputState();
		// The prefix is a constant plus the format name up to its first colon, e.g. format "a:b"
		// gives constant + "a"; outputState.Matches is then the filter over the produced files.
		outputState.OutputPrefix = StringResources.Lookup(2038892319) + outputFormatName.Split(':')[0];

		List<string> pagesAsRasters = outputFiles.Where(outputState.Matches).ToList();

		// GetDirectoryName returns null for a root path; the empty fallback keeps Path.Combine
		// from throwing on null.
		var ctxPath = Path.GetDirectoryName(outputFile) ?? string.Empty;

		// For this prefix every matching file becomes a separate output in outputFile's folder,
		// named after outputFile plus a per-file suffix.
		if (outputState.OutputPrefix == StringResources.Lookup(2038894743))
		{
			string name, outputFileName;
			var nameWithoutExtension = Path.GetFileNameWithoutExtension(outputFile);
			var extension = Path.GetExtension(outputFile);
			foreach (string p in pagesAsRasters)
			{
				// The suffix is the name after its first six characters with leading dashes
				// trimmed, e.g. a remainder of "-2" gives "2"; an empty remainder uses a fixed
				// fallback.
				name = Path.GetFileNameWithoutExtension(p).Substring(6).TrimStart('-');
				outputFileName = Path.Combine(ctxPath, nameWithoutExtension + StringResources.Lookup(2038912169) + (name.Length > 0 ? name : StringResources.Lookup(2038912161)) + extension);
				moveFile(p, outputFileName);
				conversions?.Add(outputFileName);
			}
			return;
		}

		// Otherwise exactly one matching file is required; zero or several throws an IOException
		// before anything is moved.
		if (pagesAsRasters.Count != 1)
		{
			throw new System.IO.IOException(StringResources.Lookup(2038912210) + outputFiles.Length.ToString() + StringResources.Lookup(2038912251) + outputState.OutputPrefix);
		}

		moveFile(pagesAsRasters[0], outputFile);

		// Files that did not match keep their own names and are moved next to outputFile rather
		// than being deleted with the workspace.
		foreach (string f in outputFiles.Except(pagesAsRasters))
		{
			moveFile(f, Path.Combine(ctxPath, Path.GetFileName(f)));
		}
	}

	private bool convertPdf(string inputFile, string outputFile, string convertTypeLower, ConversionDetail conversionDetail, List<String> conversions)
	{
		var state = new PdfState();
		state.Owner = this;
		state.InputPath = inputFile;

		// Null when no security settings are given; the extractors then receive a null password.
		var pdfSecurityDecryptPassword = conversionDetail.PdfSecurity?.DecryptPassword;

		// Same-format target: DocumentConverter.ConvertPdf writes the output, and a false result
		// from it is logged and returned as false.
		if (convertTypeLower == StringResources.Lookup(2038895520))
		{
			reportProgress(state.InputPath, outputFile, StringResources.Lookup(2038896543));
			if (!DocumentConverter.ConvertPdf(state.InputPath, outputFile, conversionDetail))
			{
				return logConversionNotDone(state.InputPath, convertTypeLower, StringResources.Lookup(2038912226));
			}
			reportProgress(state.InputPath, outputFile, StringResources.Lookup(2038898500));
			return true;
		}

		// Both text targets share one path: the text of the requested page range is written to
		// outputFile.
		if (convertTypeLower == StringResources.Lookup(2038895530) || convertTypeLower == StringResources.Lookup(2038898063))
		{
			reportProgress(state.InputPath, outputFile, StringResources.Lookup(2038896543));
			writeText(outputFile, DocumentConverter.ExtractText(state.InputPath, pdfSecurityDecryptPassword, PageRange.ParseDetail(conversionDetail)));
			reportProgress(state.InputPath, outputFile, StringResources.Lookup(2038898500));
			return true;
		}

		// Both targets start with PdfToOdtConverter; only the second also runs LibreOffice, so
		// only it checks that LibreOffice is installed.
		if (convertTypeLower == StringResources.Lookup(2038910180) || convertTypeLower == StringResources.Lookup(2038910306))
		{
			if (convertTypeLower == StringResources.Lookup(2038910306) && LibreOffice.Find() == null)
			{
				return logConversionNotDone(state.InputPath, convertTypeLower, StringResources.Lookup(2038912038));
			}

			reportProgress(state.InputPath, outputFile, StringResources.Lookup(2038896543));

			if (convertTypeLower == StringResources.Lookup(2038910180))
			{
				PdfToOdtConverter.ConvertPdf(state.InputPath, pdfSecurityDecryptPassword, PageRange.ParseDetail(conversionDetail), outputFile);
			}
			else
			{
				using (var workspace = new TempWorkspace())
				{
					// The intermediate file lives in the workspace and outputAndSplit moves the
					// LibreOffice result out; passing null for conversions means these outputs are
					// not recorded for the caller.
					var immediate = Path.Combine(workspace.GetPath(), StringResources.Lookup(2038912297));
					PdfToOdtConverter.ConvertPdf(state.InputPath, pdfSecurityDecryptPassword, PageRange.ParseDetail(conversionDetail), immediate);
					outputAndSplit(LibreOffice.Convert(immediate, PrimaryConversionMap[StringResources.Lookup(2038910306)], null, workspace.GetDirectory()), PrimaryConversionMap[StringResources.Lookup(2038910306)], outputFile, null);
				}
			}

			reportProgress(state.InputPath, outputFile, StringResources.Lookup(2038898500));
			return true;
		}

		// These three targets are written page by page from the PDF, honouring the page range.
		if (convertTypeLower == StringResources.Lookup(2038895518) || convertTypeLower == StringResources.Lookup(2038895432) || convertTypeLower == StringResources.Lookup(2038895540))
		{
			DocumentConverter.WriteConvertedFiles(state.InputPath, pdfSecurityDecryptPassword, convertTypeLower, outputFile, conversionDetail, OutputMode.PerPage, conversions,
				  state.OnConverted, PageRange.ParseDetail(conversionDetail));
			return true;
		}

		// Any other target is unsupported for this kind.
		return logConversionNotDone(state.InputPath, convertTypeLower, StringResources.Lookup(2038912343));
	}

	private bool convertImage(string inputFile, string outputFile, string convertTypeLower, ConversionDetail conversionDetail)
	{
		var isMagickFormat = MagickImageConverter.IsSaveFormat(convertTypeLower);

		// Accepted targets are the key decorateForPdf uses, an ImageFrameReader format or a Magick
		// save format; anything else is refused before the image is loaded.
		if (convertTypeLower != StringResources.Lookup(2038895520) && !ImageFrameReader.IsSupportedFormat(convertTypeLower) && !isMagickFormat)
		{
			return logConversionNotDone(inputFile, convertTypeLower, StringResources.Lookup(2038912393));
		}

		reportProgress(inputFile, outputFile, StringResources.Lookup(2038896543));

		// Magick loads the extensions it supports and ImageFrameReader loads the rest; the loaded
		// image is disposed after all output is written.
		using (Image image = MagickImageConverter.IsSupportedExtension(inputFile) ? MagickImageConverter.LoadBitmap(inputFile) : ImageFrameReader.LoadImage(inputFile))
		{
			if (convertTypeLower == StringResources.Lookup(2038895520))
			{
				DocumentConverter.BitmapsToPdf(ImageFrameReader.ExtractFrames(image, true), outputFile, conversionDetail);
			}
			else
			{
				DocumentConverter.DeleteIfExists(outputFile);

				if (convertTypeLower == StringResources.Lookup(2038895518))
				{
					// This target keeps every frame in one multi-page file with the configured
					// compression.
					ImageFrameReader.SaveMultiPageTiff(ImageFrameReader.ExtractFrames(image, true), outputFile, conversionDetail.ImageCompression);
				}
				else
				{
					// A quality of zero or less counts as unset and becomes 100, e.g. 0 gives 100
					// while 75 stays 75.
					int outputQuality = conversionDetail.ImageQuality > 0 ? conversionDetail.ImageQuality : 100;
					foreach (Bitmap page in ImageFrameReader.ExtractFrames(image, false))
					{
						// Each frame is disposed right after its save, so no frame bitmap outlives
						// its own write.
						using (page)
						{
							// isMagickFormat is tested first, so a target that both savers support
							// is written by Magick.
							if (isMagickFormat)
							{
								MagickImageConverter.SaveBitmap(page, outputFile, convertTypeLower, outputQuality);
							}
							else
							{
								ImageFrameReader.SaveImage(page, outputFile, convertTypeLower, outputQuality);
							}
						}
					}
				}
			}
		}

		reportProgress(inputFile, outputFile, StringResources.Lookup(2038898500));
		return true;
	}

	private bool convertEmail(string inputFile, string outputFile, string convertTypeLower, ConversionDetail conversionDetail, List<String> conversions)
	{
		var state = new ImageState();
		state.Owner = this;
		state.InputPath = inputFile;

		// The body target writes the extracted body as is and needs no LibreOffice; every other
		// target must be an image format or a PrimaryConversionMap key.
		var isBodyFormat = convertTypeLower == StringResources.Lookup(2038895499);
		var isImageOutput = ImageFrameReader.IsSupportedFormat(convertTypeLower);

		if (!isBodyFormat && !isImageOutput && !PrimaryConversionMap.ContainsKey(convertTypeLower))
		{
			return logConversionNotDone(state.InputPath, convertTypeLower, StringResources.Lookup(2038912149));
		}
		if (!isBodyFormat && LibreOffice.Find() == null)
		{
			return logConversionNotDone(state.InputPath, convertTypeLower, StringResources.Lookup(2038912038));
		}

		using (var workspace = new TempWorkspace())
		{
			reportProgress(state.InputPath, outputFile, StringResources.Lookup(2038896543));

			var mailBody = extractEmailBody(state.InputPath, workspace, conversionDetail);

			if (isBodyFormat)
			{
				DocumentConverter.DeleteIfExists(outputFile);
				// UTF8Encoding(false) writes no byte-order mark.
				File.WriteAllText(outputFile, mailBody, new UTF8Encoding(false));
				reportProgress(state.InputPath, outputFile, StringResources.Lookup(2038898500));
				return true;
			}

			// The body is saved inside the workspace so LibreOffice can read it with the same
			// input filter convertDocument uses for its three special extensions.
			var specificInput = Path.Combine(workspace.GetPath(), StringResources.Lookup(2038912416));
			File.WriteAllText(specificInput, mailBody, new UTF8Encoding(false));

			// Image targets render with the undecorated default format; other targets use their
			// own, possibly decorated, entry, which the key check above guarantees exists.
			var outputFormatName = isImageOutput
				  ? PrimaryConversionMap[StringResources.Lookup(2038895520)]
				  : decorateForPdf(PrimaryConversionMap, convertTypeLower, conversionDetail, false)[convertTypeLower];

			var outputFiles = LibreOffice.Convert(specificInput, outputFormatName, StringResources.Lookup(2038912967), workspace.GetDirectory());

			if (isImageOutput)
			{
				// One image target gets a combined output and the rest get separate outputs.
				DocumentConverter.WriteConvertedFiles(outputFiles.Single(), null, convertTypeLower, outputFile, conversionDetail,
					convertTypeLower == StringResources.Lookup(2038897892) ? OutputMode.Combined : OutputMode.Separate,
					conversions, state.OnConverted, null);
				return true;
			}

			outputAndSplit(outputFiles, outputFormatName, outputFile, conversions);

			reportProgress(state.InputPath, outputFile, StringResources.Lookup(2038898500));
		}
		return true;
	}

	private static string extractEmailBody(string inputFile, TempWorkspace workspace, ConversionDetail conversionDetail)
	{
		string mailBody, mailBodyPath;
		string[] messageReaderList;

		// Attachments go into their own subfolder of the workspace, which is created before
		// extraction writes into it.
		var attachmentsFolder = Path.Combine(workspace.GetPath(), StringResources.Lookup(2038907450));
		Directory.CreateDirectory(attachmentsFolder);

		// The UI culture is switched only for the MsgReader call and restored in finally, so the
		// thread gets its original culture back even when extraction throws.
		CultureInfo originalCulture = Thread.CurrentThread.CurrentUICulture;

		try
		{
			Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(StringResources.Lookup(2038912462));
			var msgReader = new Reader((Stream)null);
			msgReader.UseCustomHeaderStyle = true;

			messageReaderList = msgReader.ExtractToFolder(workspace.GetPath(inputFile), attachmentsFolder, ReaderHyperLinks.None, default(MessageType?), (Stream)null, false);
		}
		finally
		{
			Thread.CurrentThread.CurrentUICulture = originalCulture;
		}

		// If the extractor returned no files, the message is treated as unreadable and an
		// exception is thrown rather than false returned.
		if (messageReaderList == null || messageReaderList.Length == 0)
		{
			throw new InvalidDataException(StringResources.Lookup(2038912450) + inputFile);
		}

		// The first returned path is taken as the body file; later entries are not read here.
		mailBodyPath = messageReaderList[0];

		mailBody = File.ReadAllText(mailBodyPath);

		// A body whose extension is neither of the two constants is HTML-encoded and wrapped, then
		// returned without header or attachment removal and without prepareHtml.
		if (!String.Equals(Path.GetExtension(mailBodyPath), StringResources.Lookup(2038894832), StringComparison.OrdinalIgnoreCase) &&
			!String.Equals(Path.GetExtension(mailBodyPath), StringResources.Lookup(2038912703), StringComparison.OrdinalIgnoreCase))
		{
			return StringResources.Lookup(2038913567) + WebUtility.HtmlEncode(mailBody) + StringResources.Lookup(2038913635);
		}

		// EmailSkipHeader takes precedence over EmailSkipAttachments, so only one pattern is ever
		// removed; Singleline lets a pattern span line breaks.
		if (conversionDetail.EmailSkipHeader)
		{
			mailBody = Regex.Replace(mailBody,
				StringResources.Lookup(2038913670),
						string.Empty,
						RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}
		else if (conversionDetail.EmailSkipAttachments)
		{
			mailBody = Regex.Replace(mailBody, StringResources.Lookup(2038913789), string.Empty, RegexOptions.Singleline);
		}

		// Cleanup happens before the links are rewritten, and attachment references are resolved
		// against the folder that holds the body file.
		return replaceAttachmentImagePath(prepareHtml(mailBody), Path.GetDirectoryName(mailBodyPath));
	}

	private static string prepareHtml(string html)
	{
		// Matches of the first pattern are removed before the insertion point is searched for.
		html = Regex.Replace(html, StringResources.Lookup(2038913880), string.Empty, RegexOptions.IgnoreCase);
		var htmlBody = Regex.Match(html, StringResources.Lookup(2038913914), RegexOptions.IgnoreCase);
		if (!htmlBody.Success)
		{
			return StringResources.Lookup(2038913896) + html;
		}
		// The fixed snippet goes right after the first match, e.g. a match at index 10 with length
		// 6 inserts at 16; with no match the snippet is prepended instead.
		return html.Insert(htmlBody.Index + htmlBody.Length, StringResources.Lookup(2038913896));
	}

	private static string replaceAttachmentImagePath(string inputString, string replacePath)
	{
		var linkState = new LinkState();
		linkState.Replacement = replacePath;
		// Every match is passed to LinkState.Replace, which gets replacePath through Replacement.
		return Regex.Replace(inputString, StringResources.Lookup(2038914014), linkState.Replace, RegexOptions.IgnoreCase);
	}

	private bool logConversionNotDone(string inputFile, string convertTypeLower, string reason)
	{
		// Always returns false so callers can return its result directly as the conversion
		// outcome; the reason appears only in the Info log.
		s_log.Info(StringResources.Lookup(2038913106) + inputFile + StringResources.Lookup(2038896867) + convertTypeLower + StringResources.Lookup(2038902627) + reason + StringResources.Lookup(2038913133));
		return false;
	}

	private void reportProgress(string inputFile, string outputFile, string status)
	{
		_updateHandler?.Invoke(inputFile, outputFile, status);
	}

	private static void writeText(string outputFile, string text)
	{
		DocumentConverter.DeleteIfExists(outputFile);
		// StreamWriter writes UTF-8 without a byte-order mark, and WriteLine adds a line break
		// after the text.
		using (var writer = new StreamWriter(outputFile))
		{
			writer.WriteLine(text);
		}
	}

	private static void moveFile(string from, string to)
	{
		// File.Move throws when the destination exists, so an earlier file at the target is
		// deleted first and repeated conversions overwrite it.
		DocumentConverter.DeleteIfExists(to);
		File.Move(from, to);
	}

	private sealed partial class ConverterState
	{
		public ConversionService Owner;
		public string InputPath;

		public void OnConverted(string outputPath, string status)
		{
			Owner.reportProgress(InputPath, outputPath, status);
		}
	}

	private sealed partial class OutputState
	{
		/// <summary>
		/// Set by outputAndSplit before Matches is used as the file filter.
		/// </summary>
		public string OutputPrefix;

		public bool Matches(string file)
		{
			return file.EndsWith(OutputPrefix, StringComparison.OrdinalIgnoreCase);
		}
	}

	private sealed partial class PdfState
	{
		/// <summary>
		/// Filled by convertPdf; only its page-image branch hands OnConverted to
		/// WriteConvertedFiles.
		/// </summary>
		public ConversionService Owner;
		public string InputPath;

		public void OnConverted(string outputPath, string status)
		{
			Owner.reportProgress(InputPath, outputPath, status);
		}
	}

	private sealed partial class LinkState
	{
		/// <summary>
		/// Folder of the body file, set before Replace is used as the match evaluator.
		/// </summary>
		public string Replacement;

		/// <summary>
		/// The first group holds the link; a relative one is made an absolute file URI under
		/// Replacement, and a link with a scheme or a rooted path stays as it is.
		/// </summary>
		public string Replace(Match m)
		{
			Group link = m.Groups.Count > 1 && m.Groups[1].Success ? m.Groups[1] : m.Groups[0];
			if (link.Value.Length == 0 || link.Value.Contains(":") || Path.IsPathRooted(link.Value))
			{
				return m.Value;
			}
			string target = new Uri(Path.Combine(Replacement, Uri.UnescapeDataString(link.Value))).AbsoluteUri;
			return m.Value.Substring(0, link.Index - m.Index) + target + m.Value.Substring(link.Index - m.Index + link.Length);
		}
	}

	private sealed partial class ImageState
	{
		/// <summary>
		/// Filled by convertEmail before OnConverted is handed to WriteConvertedFiles for image
		/// targets.
		/// </summary>
		public ConversionService Owner;
		public string InputPath;

		public void OnConverted(string outputPath, string status)
		{
			Owner.reportProgress(InputPath, outputPath, status);
		}
	}

	private sealed partial class TempWorkspace : IDisposable
	{
		/// <summary>
		/// A new GUID for each instance gives every conversion its own folder under the system temp
		/// path, so conversions running at the same time do not share files.
		/// </summary>
		private readonly string _path = Path.Combine(Path.GetTempPath(), StringResources.Lookup(2038910105) + Guid.NewGuid().ToString(StringResources.Lookup(2038910088)));

		public TempWorkspace()
		{
			// The folder is created in the constructor so it exists before anything is written
			// into it.
			Directory.CreateDirectory(GetPath());
		}

		public void Dispose()
		{
			try
			{
				// The recursive delete removes everything still inside, including any output that
				// was not moved out.
				Directory.Delete(GetPath(), true);
			}
			catch (Exception ex)
			{
				// Failure is logged, not thrown: an exception from Dispose would replace any
				// exception already leaving the using block.
				s_log.Warn(StringResources.Lookup(2038910134) + GetPath(), ex);
			}
		}

		public string GetPath()
		{
			return _path;
		}

		/// <summary>
		/// Copies file into the workspace under the six-character stem "source" with its own
		/// extension, so LibreOffice names its results after that stem (outputAndSplit cuts it off).
		/// </summary>
		public string GetPath(string file)
		{
			string copy = Path.Combine(_path, "source" + Path.GetExtension(file));
			File.Copy(file, copy, true);
			return copy;
		}

		/// <summary>
		/// The folder LibreOffice writes into, apart from the copied input.
		/// </summary>
		public string GetDirectory()
		{
			return Directory.CreateDirectory(Path.Combine(_path, "out")).FullName;
		}
	}
}
