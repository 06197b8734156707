/*
 * Runs one command-line invocation and turns its outcome into an exit code. Version, help, mode
 * listing and licence display run without a licence check; every other command is a conversion. A
 * conversion first validates the target type and licence. It then loads named saved settings,
 * builds one SecurityInfo and expands path arguments into files. Those files are grouped into jobs
 * that share settings, output folder and keep flag. Each job runs through ConversionEntry.RunOnce.
 * ConversionReporter prints each result through reportResult as text or one-line JSON. The tallied
 * results give the exit code: 0 all converted, 1 partial, 2 none or an unexpected error, 3 a
 * CliException, 4 a licence problem.
 */
using ObroTra.BaseTools.Rules.Actions;
using ObroTra.Conversions;
using ObroTra.Utils.Licensing;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace ObroTra.Cli
{
    /// <summary>
    /// Runs the application's functionality directly from the command line.
    /// </summary>
    public partial class CliRunner
    {

        private readonly TextWriter stdout;
        private readonly TextWriter stderr;
        /// <summary>
        /// Called anew by each command that needs a licence, so every run sees the current licence
        /// state.
        /// </summary>
        private readonly Func<LicenseState> checkLicense;
        private readonly CancellationToken cancel;
        private readonly ConversionSettingsStore settings;

        public const string DefaultEncryptAlgo = "aesx256";

        /// <param name="stdout">Text that can be directly returned to <a
        ///     href="https://en.wikipedia.org/wiki/Standard_streams#Standard_output_.28stdout.29">stdout</a></param>
        /// <param name="stderr">May be assigned to a logger that also
        ///     outputs the string to <a
        ///     href="https://en.wikipedia.org/wiki/Standard_streams#Standard_error_.28stderr.29">stderr</a></param>
        /// <param name="settings">If <c>null</c>, a new
        ///     <see cref="ConversionSettingsStore"/> is used</param>
        public CliRunner(TextWriter stdout, TextWriter stderr, Func<LicenseState> checkLicense, CancellationToken cancel,
            ConversionSettingsStore settings = null)
        {
            this.stdout = stdout;
            this.stderr = stderr;
            this.checkLicense = checkLicense;
            this.cancel = cancel;
            // Without a supplied store, named settings are looked up in a new
            // ConversionSettingsStore built with null.
            this.settings = settings ?? new ConversionSettingsStore(null);
        }

        private static readonly ILog logger = LogManager.GetLogger(typeof(CliRunner));

        /// <param name="args">The usual command-line arguments</param>
        /// <returns>The exit code to return to the system</returns>
        public int Run(string[] args)
        {
            // Parsing sits inside the try, so a CliException thrown by CommandLineParser also ends
            // in exit code 3.
            try
            {
                CommandLineOptions command = CommandLineParser.ParseArguments(args);

                switch (command.GetSource())
                {
                    // The following operations do not need authentication of the current user
                    // nor do they work with files.
                    case CommandKind.Version:
                        stdout.WriteLine(StringResources.Lookup(2038902705));
                        return 0;
                    case CommandKind.Help:
                        stdout.WriteLine(HelpText.CliUsage(true, false));
                        return 0;
                    case CommandKind.ListModes:
                        // GetMarker() may be null, which makes listModes print every type instead
                        // of one.
                        return listModes(command.GetMarker());
                    case CommandKind.License:
                        return showLicense();
                    default:
                        // Any command kind not handled above is treated as a conversion.
                        return convertFiles(command);
                }
            }
            catch (CliException e)
            {
                // Usage errors print the message plus one more fixed line and return 3, distinct
                // from the unexpected-error code 2.
                stderr.WriteLine(StringResources.Lookup(2038903934) + e.Message);
                stderr.WriteLine(StringResources.Lookup(2038903922));
                return 3;
            }
            catch (Exception e)
            {
                // The exception goes to log4net, so the stack trace is kept while stderr shows
                // only the message; code 2 is shared with "nothing converted".
                logger.Error(StringResources.Lookup(2038903952), e);
                stderr.WriteLine(StringResources.Lookup(2038903934) + e.Message);
                return 2;
            }
        }

        /// <summary>
        /// With a null typeName, prints each type with its targets and then the PDF crypto
        /// algorithm names. Otherwise an exact type name is tried first. Failing that, typeName is
        /// resolved as a file name: when it lacks the lookup string that convertFiles puts between
        /// a base name and the target type, another lookup string is prefixed first.
        /// </summary>
        int listModes(string typeName)
        {
            if (typeName is null)
            {
                foreach (string t in DocConversionAction.GetAllTypes())
                {
                    stdout.WriteLine(t + StringResources.Lookup(2038903980));
                    stdout.WriteLine(StringResources.Lookup(2038903972) + string.Join(StringResources.Lookup(2038903988), possiblesFor(t)));
                }

                stdout.WriteLine(StringResources.Lookup(2038904029));
                stdout.WriteLine(StringResources.Lookup(2038903972) + string.Join(StringResources.Lookup(2038903988), SecurityInfo.GetPdfCryptoAlgorithms()));

                return 0;
            }

            string f = DocConversionAction.GetAllTypes().FirstOrDefault(t => t == typeName)
                    ?? DocConversionAction.GetDocConversionFromFilename(typeName.Contains(StringResources.Lookup(2038892319)) ? typeName : StringResources.Lookup(2038904043) + typeName);
            // A resolution that yields ALL_KEY is rejected with a CliException, so exit code 3.
            if (f == DocConversionAction.ALL_KEY)
                throw new CliException(StringResources.Lookup(2038896313) + typeName + StringResources.Lookup(2038904095));

            stdout.WriteLine(string.Join(StringResources.Lookup(2038903988), possiblesFor(f)));
            return 0;
        }

        /// <summary>
        /// Duplicates are dropped and names sorted ordinally, so the order is stable and
        /// case-sensitive: "pdf", "PDF", "docx" print as "PDF", "docx", "pdf".
        /// </summary>
        static IEnumerable<string> possiblesFor(string type) =>
            DocConversionAction.GetPossibleConversionTypesFor(type)
            .Distinct()
            .OrderBy(t => t, StringComparer.Ordinal)
            ;

        int showLicense()
        {
            // Licence details are printed whenever data exists, even when the status check below
            // then fails.
            LicenseState chk = checkLicense();

            LicenseData licenseData = chk.GetLicenseData();
            if (licenseData != null)
            {
                stdout.WriteLine(StringResources.Lookup(2038904106) + licenseData.m_emailID
                    + (string.IsNullOrEmpty(licenseData.m_companyName) ? string.Empty : StringResources.Lookup(2038902627) + licenseData.m_companyName + StringResources.Lookup(2038896958)));
                stdout.WriteLine(StringResources.Lookup(2038904150) + licenseData.m_licenseType + (LicenseUtil.IsValid(licenseData) ? StringResources.Lookup(2038904130) : string.Empty));
                // DateTime.MinValue marks data without a subscription end, so that line is left
                // out.
                if (licenseData.m_subscriptionExpirationTime != DateTime.MinValue)
                    stdout.WriteLine(StringResources.Lookup(2038904181) + licenseData.m_subscriptionExpirationTime.ToShortDateString());
            }

            // A true IsLicenseInvalid() prints a line and returns 0; a false one writes
            // licenseIssue to stderr and returns 4, the same test and code convertFiles uses.
            if (chk.IsLicenseInvalid())
            {
                stdout.WriteLine(StringResources.Lookup(2038904161));
                return 0;
            }

            stderr.WriteLine(StringResources.Lookup(2038903934) + licenseIssue(chk));
            return 4;
        }

        static string licenseIssue(LicenseState chk)
        {
            // Every status not listed below falls through to one general message.
            switch (chk.GetStatus())
            {
                case ActionKind.NoLicense:
                    return StringResources.Lookup(2038904252);
                case ActionKind.CorruptedLicense:
                    return StringResources.Lookup(2038905375);
                case ActionKind.TrialExpired:
                    return StringResources.Lookup(2038905467);
                case ActionKind.ProEditionApplicationExpired:
                    return StringResources.Lookup(2038905533);
                case ActionKind.SubscriptionExpired:
                    return StringResources.Lookup(2038905626);
                case ActionKind.ObroTraNotInstalled:
                    return StringResources.Lookup(2038905699);
                case ActionKind.IncorrectPackageID:
                    return StringResources.Lookup(2038905813);
                case ActionKind.VerificationFailed:
                    return StringResources.Lookup(2038904884);
                default:
                    return StringResources.Lookup(2038905012);
            }
        }

        int convertFiles(CommandLineOptions args)
        {
            // The target type is checked before the licence, so a mistyped type fails with code 3
            // even without a licence.
            if (!DocConversionAction.GetAllTypes().Any(t => t == args.ToType))
                throw new CliException(StringResources.Lookup(2038905103) + args.ToType + StringResources.Lookup(2038905142));

            // Conversions and some others require a fully valid license
            LicenseState chk = checkLicense();
            // No file is looked at before this check; failing it returns 4 with the licence issue
            // on stderr.
            if (!chk.IsLicenseInvalid())
            {
                stderr.WriteLine(StringResources.Lookup(2038903934) + licenseIssue(chk));
                return 4; // exit code on license failure
            }

            // These settings will be applied to every file.
            ConversionDetail appliedSettings = null;
            // A settings name that the store doesn't know stops the run with a CliException. The
            // message quotes and lists one extra lookup entry followed by all stored names.
            if (args.GetComment() != null)
            {
                appliedSettings = settings.Get(args.GetComment());
                if (appliedSettings is null)
                {
                    IEnumerable<string> names = new[] { StringResources.Lookup(2038905167) }.Concat(settings.GetNames());
                    throw new CliException(StringResources.Lookup(2038905153) + args.GetComment() + StringResources.Lookup(2038905246)
                            + string.Join(StringResources.Lookup(2038900855), names.Select(n => '"' + n + '"')));
                }
            }

            // When saved settings carry PdfSecurity, prepareSecurity changes and returns that
            // object itself rather than building a new one.
            SecurityInfo security = prepareSecurity(args, appliedSettings?.PdfSecurity);

            // Prepare the output directory if requested by user. It must not be an existing file.
            string outDir = null;
            if (args.GetDisplayName() != null)
            {
                // Only an existing file is refused here; a folder that doesn't exist yet passes.
                outDir = Path.GetFullPath(args.GetDisplayName());
                if (File.Exists(outDir))
                    throw new CliException(StringResources.Lookup(2038905229) + args.GetDisplayName() + StringResources.Lookup(2038905278));
            }


            // Now gather a list of files to convert and subdivide it by existing settings.
            var results = new List<OptionValue>();
            // Each ConversionJob groups files that can share one RunOnce call.
            var jobs = new List<ConversionJob>();
            // Counts only files named directly whose target type is unsupported; it feeds
            // totalAttempted.
            int skipped = 0;
            // Maps each gathered file to the base folder used for its relative output subfolder;
            // keys ignore case like file paths.
            var rootDirs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var gathered in gatherFiles(args, rootDirs))
            {
                string path = gathered.Key;
                bool namedDirectly = gathered.Value;
                // A null result means the file cannot be converted to the requested type.
                ConversionDetail cd = ConversionFactory.BuildFromFilename(path, args.ToType, appliedSettings);

                // target format is not suported for this path
                if (cd is null)
                {
                    // Only files named directly are reported and counted as skipped. Unsupported
                    // files found by enumerating a folder are dropped silently and don't count
                    // toward totalAttempted.
                    if (namedDirectly)
                    {
                        // The skip goes into results as well, so it is counted in
                        // skippedResults later.
                        var skip = OptionValue.CreateText(path, StringResources.Lookup(2038905249) + args.ToType);
                        results.Add(skip);
                        skipped++;
                        reportResult(args, skip);
                    }
                    continue;
                }


                // Without an output folder, results go next to the source. With one, they go flat
                // into it when GetHidden() is set or GetReadOnly() is not. Otherwise the file's
                // subfolder relative to its rootDirs entry is added below the output folder.
                var wantedRelDir = outDir == null ? Path.GetDirectoryName(path)
                                   : args.GetHidden() || !args.GetReadOnly() ? outDir
                                                                            : Path.Combine(outDir, PathUtil.GetRelativeSubdirectory(rootDirs[path], path));
                // KeepExisting is true when GetCompressed() is not set. It is also true whenever
                // the computed target path equals the source path ignoring case, so that case
                // never asks to replace the source.
                var wantedKeep = !args.GetCompressed() || isEqualPath(Path.Combine(wantedRelDir, Path.GetFileNameWithoutExtension(path) + StringResources.Lookup(2038892319) + cd.ConvertToType), path);

                // Reuse ConversionJob object for multiple conversions
                // by scanning a small list.
                var job = jobs.FirstOrDefault(c => c.Detail.isDeeplyEqualTo(cd) && c.OutputDir == wantedRelDir && c.KeepExisting == wantedKeep);
                if (job is null)
                {
                    // Command-line overrides and security are applied once per new job; the paths
                    // of later matching files join this job.
                    applyOptions(cd, args, security);

                    job = new ConversionJob
                    {
                        Detail = cd,
                        OutputDir = wantedRelDir,
                        KeepExisting = wantedKeep
                    };
                    jobs.Add(job);
                }
                // Order of SourcePaths follows gathering order, which is the sorted enumeration
                // order of each folder.
                job.SourcePaths.Add(path); // update existing item
            }


            // Now convert the files
            var callback = new ConversionReporter(this, args, cancel);

            // The handler is removed in the finally block, so the static event never keeps this
            // runner after the run, even when a job throws.
            Action<Descriptor> handler = d => freeEngineFailed(d, args);
            DocConversionAction.FreeEngineFailed += handler;
            try
            {
                foreach (ConversionJob job in jobs)
                {
                    // Cancellation is checked between jobs; a running job sees the token through
                    // the reporter's Cancel property.
                    if (cancel.IsCancellationRequested)
                        break;

                    // PreserveFolders stays false because each job's OutputDir already carries any
                    // folder structure chosen above.
                    var entry = new ConversionEntry(delegate { }, delegate { })
                    {
                        ConversionSource = new ConversionSource { SourceType = ConversionSourceType.ONE_TIME_RUN, SourcePaths = job.SourcePaths },
                        ConvertToDir = job.OutputDir,
                        ConversionDetail = job.Detail,
                        KeepExistingFiles = job.KeepExisting,
                        PreserveFolders = false
                    };
                    // RunOnce returns one result per handled file, and these results are what the
                    // totals below count.
                    results.AddRange(entry.RunOnce(callback));
                }
            }
            finally
            {
                DocConversionAction.FreeEngineFailed -= handler;
            }


            // Sum up the results
            int converted = results.Count(e => e.GetKind() == ArgumentKind.OK);
            int skippedResults = results.Count(e => e.GetKind() == ArgumentKind.Skipped);
            int failed = results.Count(e => e.GetKind() == ArgumentKind.Failed);

            // For example, 10 queued paths plus 2 directly named skips give 12.
            int totalAttempted = jobs.Sum(c => c.SourcePaths.Count) + skipped;

            // Files with no result, such as those left after cancelling: with 12 attempted, 2
            // skips and 6 results, retry is 12 − 8 = 4.
            int retry = totalAttempted - results.Count;

            if (cancel.IsCancellationRequested)
                stderr.WriteLine(StringResources.Lookup(2038905335) + retry.ToString() + StringResources.Lookup(2038906398));

            // The summary is left out when GetEncrypted() or GetSigned() is set; in the
            // GetSigned() mode stdout then holds only the JSON lines.
            if (!args.GetEncrypted() && !args.GetSigned())
                stdout.WriteLine(converted + StringResources.Lookup(2038906371) + skippedResults + StringResources.Lookup(2038906414) + failed + StringResources.Lookup(2038906462)
                    + (retry > 0 ? StringResources.Lookup(2038900855) + retry + StringResources.Lookup(2038906449) : string.Empty));

            // With no file attempted, the message lists the path arguments given and the run
            // returns 2.
            if (totalAttempted == 0)
            {
                stderr.WriteLine(StringResources.Lookup(2038906494) + args.ToType + StringResources.Lookup(2038906524) + string.Join(StringResources.Lookup(2038900855), args.GetExclusions()));
                return 2; // exit code of not treating the whole (empty) folder set
            }

            // Skips count toward totalAttempted, so one skipped file among 6 with 5 converted
            // gives 1, not 0.
            if (converted == totalAttempted)
                return 0; // 0: complete success

            return converted == 0 ? 2 : 1; // 1: partial success; 2: nothing converted
        }

        /// <returns>
        /// List of file paths to be converted paired up with
        /// the information if the file was named directly.<br/>
        /// The paths are expanded to full paths however argument directory is
        /// enumerated with arguments pattern in its own order.
        /// </returns>
        static List<KeyValuePair<string, bool>> gatherFiles(CommandLineOptions a, IDictionary<string, string> rootDirs)
        {
            var files = new List<KeyValuePair<string, bool>>();
            var seenFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            void addUniqOrdered(string path, bool namedDirectly)
            {
                if (seenFiles.Contains(path))
                    return;
                seenFiles.Add(path);
                files.Add(new KeyValuePair<string, bool>(path, namedDirectly));
            }

            foreach (string parg in a.GetExclusions())
            {
                string f;
                try
                {
                    f = Path.GetFullPath(parg);
                }
                catch (Exception e)
                {
                    // Exceptions from Path.GetFullPath, such as invalid characters, become a
                    // CliException that names the argument, giving exit 3.
                    throw new CliException(StringResources.Lookup(2038896313) + parg + StringResources.Lookup(2038906515) + e.Message);
                }

                if (File.Exists(f))
                {
                    addUniqOrdered(f, true);
                    // For a directly named file, its own folder is the root, and this entry
                    // overwrites any root set by an earlier folder argument.
                    rootDirs[f] = Path.GetDirectoryName(f);
                    continue;
                }

                if (Directory.Exists(f))
                {
                    string[] dirFiles = Directory.GetFiles(f, StringResources.Lookup(2038890542), a.GetReadOnly() ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
                    Array.Sort(dirFiles, StringComparer.OrdinalIgnoreCase);
                    foreach (string path in dirFiles)
                    {
                        addUniqOrdered(path, false);
                        if (!rootDirs.ContainsKey(path)) // first wins
                            rootDirs[path] = Path.GetDirectoryName(f.TrimEnd('\\', '/')) ?? f;
                    }
                    continue;
                }

                throw new CliException(StringResources.Lookup(2038896313) + parg + StringResources.Lookup(2038906505));
            }

            return files;
        }

        /// <summary>
        /// Both paths are normalized first, so relative and absolute forms of one file compare
        /// equal, ignoring case.
        /// </summary>
        static bool isEqualPath(string p1, string p2) =>
            string.Equals(Path.GetFullPath(p1), Path.GetFullPath(p2), StringComparison.OrdinalIgnoreCase);

        /// <exception cref="CliException"/>
        static SecurityInfo prepareSecurity(CommandLineOptions a, SecurityInfo s)
        {
            // An empty EncryptAlgo makes the algorithm step below pick the default when encryption
            // is turned on.
            SecurityInfo result = s ?? new SecurityInfo() { EncryptAlgo = string.Empty };

            if (a.GetRecursive())
                result.RemoveRestrictions = true;
            if (a.GetVerbose())
                result.PdfRemoveCertificate = true;

            // The decryption password is taken from whatever Resolve returns for the given lookup
            // string.
            if (a.GetPrimaryAction() != null)
                result.DecryptPassword = a.GetPrimaryAction().Resolve(StringResources.Lookup(2038901417));

            // If either encryption password option is given, both passwords are reassigned. An
            // option not given yields null through ?. and clears that saved password. Encryption
            // is then switched on.
            if (a.GetSecondaryAction() != null || a.GetFallbackAction() != null)
            {
                result.EncryptUserPassword = a.GetSecondaryAction()?.Resolve(StringResources.Lookup(2038901459));
                result.EncryptOwnerPassword = a.GetFallbackAction()?.Resolve(StringResources.Lookup(2038901756));
                result.EncryptionEnabled = true;
            }
            else if (!result.EncryptionEnabled)
                return result;

            // The chosen name is matched ignoring case against the enum names and stored in their
            // spelling; no match lists all names in a CliException.
            if (a.GetPattern() != null || string.IsNullOrEmpty(result.EncryptAlgo))
            {
                string wanted = a.GetPattern() ?? StringResources.Lookup(2038906547);
                List<string> all = SecurityInfo.GetPdfCryptoAlgorithms();
                result.EncryptAlgo = all.FirstOrDefault(alg => string.Equals(alg, wanted, StringComparison.OrdinalIgnoreCase));
                if (result.EncryptAlgo is null)
                    throw new CliException(StringResources.Lookup(2038906533) + string.Join(StringResources.Lookup(2038900855), all));
            }

            return result;
        }

        /// <summary>
        /// Copies only the options actually given onto the detail, so saved settings remain
        /// otherwise. Boolean options can only switch features on, never off.
        /// </summary>
        static void applyOptions(ConversionDetail detail, CommandLineOptions a, SecurityInfo security)
        {
            if (a.GetPriority() != null)
                detail.ImageQuality = a.GetPriority().Value;
            if (a.GetQuality() != null)
                detail.ImageResolution = a.GetQuality().Value;
            if (a.GetTemplate() != null)
                detail.ImageCompression = a.GetTemplate();

            if (a.GetPreserveFormatting())
                detail.PdfFitToPage = true;
            if (a.GetKeepHistory())
                detail.PdfMargins = true;
            if (a.GetOverwriteExisting())
                detail.CellsAutofitRowsColumns = true;

            if (a.GetDeleteSource())
                detail.EmailSkipHeader = true;
            if (a.GetOpenResult())
                detail.EmailSkipAttachments = true;

            if (a.GetKeywords() != null)
                detail.PageRange = a.GetKeywords();

            if (a.GetOutputFolder() != null)
                detail.PdfPageSize = a.GetOutputFolder();
            if (a.GetOutputName() != null)
                detail.PdfOrientation = a.GetOutputName();

            if (a.GetExtension() != null)
                detail.PdfTitle = a.GetExtension();
            if (a.GetAuthor() != null)
                detail.PdfAuthor = a.GetAuthor();
            if (a.GetTitle() != null)
                detail.PdfSubject = a.GetTitle();
            if (a.GetSubject() != null)
                detail.PdfKeywords = a.GetSubject();

            if (a.GetLanguage() != null)
                detail.CsvDelimiter = a.GetLanguage();
            if (a.GetEncoding() != null)
                detail.CsvEncoding = a.GetEncoding();
            if (a.GetEmbedded())
                detail.CsvFirstSheetOnly = true;

            // GetCompact() takes precedence; GetPrefix() is used only when it is not set, and then
            // also supplies AfterConvertingFolder.
            if (a.GetCompact())
                detail.AfterConverting = Constants.RecycleAction;
            else if (a.GetPrefix() != null)
            {
                detail.AfterConverting = StringResources.Lookup(2038906608);
                detail.AfterConvertingFolder = a.GetPrefix();
            }

            // Every new job receives this same SecurityInfo instance.
            detail.PdfSecurity = security;
        }

        void reportResult(CommandLineOptions a, OptionValue result)
        {
            // In the GetSigned() mode, each result becomes one JSON object on a single line
            // (Formatting.None), so every line parses by itself.
            if (a.GetSigned())
            {
                var root = new JObject
                {
                        [StringResources.Lookup(2038906599)] = result.GetName(),
                        [StringResources.Lookup(2038906648)] = statusName(result.GetKind()),
                        [StringResources.Lookup(2038906634)] = result.GetFirstValue()
                };
                root[StringResources.Lookup(2038906687)] = new JArray(result.GetValues().ToArray());
                root[StringResources.Lookup(2038906673)] = result.GetText();
                // Null source gives JSON null, a default source a fixed lookup string, any other
                // the source path.
                root[StringResources.Lookup(2038906661)] = result.GetSource() == null ? null
                    : result.GetSource().IsDefault() ? StringResources.Lookup(2038906708) : result.GetSource().GetPath();
                root[StringResources.Lookup(2038906695)] = result.GetDescription();
                stdout.WriteLine(root.ToString(Newtonsoft.Json.Formatting.None));
            }
            else if (result.GetKind() == ArgumentKind.OK)
            {
                // Successful results are silenced by GetEncrypted(), but failures and skips below
                // are always printed.
                if (!a.GetEncrypted())
                {
                    // With 3 output values, the first is shown and the suffix carries 2, the count
                    // of the others.
                    string more = result.GetValues().Count > 1 ? StringResources.Lookup(2038906738) + (result.GetValues().Count - 1) + StringResources.Lookup(2038906727) : string.Empty;
                    stdout.WriteLine(StringResources.Lookup(2038906770) + result.GetName() + StringResources.Lookup(2038906752) + result.GetFirstValue()
                        + more + outputOrDir(result));
                }
            }
            else if (result.GetKind() == ArgumentKind.Failed)
            {
                stdout.WriteLine(StringResources.Lookup(2038906807) + result.GetName() + StringResources.Lookup(2038906789));
            }
            else
            {
                stdout.WriteLine(StringResources.Lookup(2038906860) + result.GetName() + StringResources.Lookup(2038899523) + result.GetText());
            }
        }

        static string outputOrDir(OptionValue list)
        {
            // A source, when present, wins over the description; without either nothing is
            // appended.
            if (list.GetSource() != null)
            {
                if (!list.GetSource().IsDefault())
                    return StringResources.Lookup(2038905882) + list.GetSource().GetPath();
                return StringResources.Lookup(2038905857);
            }
            if (list.GetDescription() == null)
                return string.Empty;
            return StringResources.Lookup(2038905943) + list.GetDescription();
        }

        static string statusName(ArgumentKind kind)
        {
            // Gives the JSON status: OK and Failed have their own strings, and every other kind,
            // such as Skipped, shares the third.
            switch (kind)
            {
                case ArgumentKind.OK:
                    return StringResources.Lookup(2038905983);
                case ArgumentKind.Failed:
                    return StringResources.Lookup(2038905967);
                default:
                    return StringResources.Lookup(2038905953);
            }
        }

        /// <summary>
        /// The free engine's failure on one file goes to stderr whatever the output mode, with
        /// the error and whether another engine is tried next.
        /// </summary>
        void freeEngineFailed(Descriptor d, CommandLineOptions args)
        {
            stderr.WriteLine(d.GetRuleName() + ": " + d.GetTargetColumn() + (d.IsRequired() ? " (trying the other engine)" : string.Empty));
        }

        /// <summary>
        /// One batch for RunOnce: source paths that share a deeply equal detail, the same output
        /// folder and the same keep flag.
        /// </summary>
        sealed class ConversionJob
        {
            public ConversionJob()
            {
            }

            public List<string> SourcePaths = new List<string>();
            public ConversionDetail Detail;
            public string OutputDir;
            public bool KeepExisting;
        }

        /// <summary>
        /// Bridges conversion progress to the runner: only the per-result callback prints, through
        /// reportResult, and the batch-level callbacks do nothing.
        /// </summary>
        sealed class ConversionReporter : ConversionEntry.IConversionProgress
        {
            private readonly CliRunner runner;
            private readonly CommandLineOptions args;
            private readonly CancellationToken cancel;

            public ConversionReporter(CliRunner runner, CommandLineOptions args, CancellationToken cancel)
            {
                this.runner = runner;
                this.args = args;
                this.cancel = cancel;
            }

            public void ReportProgress(IList<string> allInputFiles)
            {
            }

            public void ReportProgress(OptionValue e)
            {
                runner.reportResult(args, e);
            }

            public void ReportCompleted()
            {
            }

            /// <summary>
            /// Exposes the runner's token so a running conversion can notice cancellation between
            /// files.
            /// </summary>
            CancellationToken ConversionEntry.IConversionProgress.Token { get => cancel; }
        }
    }
}
