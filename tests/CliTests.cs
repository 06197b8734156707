/*
 * Drives the command-line runner with captured stdout and stderr and checks exit codes and
 * messages: 0 for help and listings, 3 for usage errors and 4 when no licence is present. Command
 * words and expected messages come from StringResources, so they match whatever the string table
 * yields. One test starts the built executable under mono. Another reaches the non-public
 * convertFiles by reflection, so the type check is tested apart from the parser. The last runs a
 * one-time ConversionEntry over two temporary files, with RecordingProgress collecting what the
 * run reports.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using ObroTra.BaseTools.Rules.Actions;
using ObroTra.Cli;
using ObroTra.Conversions;
using Xunit;

namespace ObroTraConverter.Tests
{
    /// <summary>
    /// The command line, driven the way Program.RunCli builds its runner. Hidden names read as
    /// h plus their ids, so a command word is typed that way.
    /// </summary>
    public class CliTests
    {
        private static readonly string HelpCommand = StringResources.Lookup(2038901019);
        private static readonly string ListCommand = StringResources.Lookup(2038900983);
        private static readonly string LicenseCommand = StringResources.Lookup(2038900969);
        private static readonly string ConvertCommand = StringResources.Lookup(2038900933);

        /// <summary>
        /// xUnit makes a new instance for each test, so these writers start empty each time, but
        /// several Run calls within one test add to the same text.
        /// </summary>
        private readonly StringWriter stdout = new StringWriter();
        private readonly StringWriter stderr = new StringWriter();

        private CliRunner NewRunner()
        {
            return new CliRunner(stdout, stderr, CommandFactory.LoadProductInfo, CancellationToken.None, null);
        }

        private int Run(params string[] args)
        {
            return NewRunner().Run(args);
        }

        private int RunConvert(CommandLineOptions options)
        {
            // convertFiles is non-public, so it is found by name. If it is renamed, GetMethod
            // gives null and Invoke fails with NullReferenceException. Exceptions thrown inside it
            // arrive wrapped in TargetInvocationException.
            MethodInfo convertFiles = typeof(CliRunner).GetMethod("convertFiles", BindingFlags.Instance | BindingFlags.NonPublic);
            return (int)convertFiles.Invoke(NewRunner(), new object[] { options });
        }

        [Fact]
        public void ProgramStartsCommandLineModeAndNoArgumentsIsAUsageError()
        {
            string exe = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "ObroTraConverter.exe");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" -2038937575")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true
            };
            using (Process process = Process.Start(start))
            {
                // Closing stdin at once gives the child end of input, so it cannot sit waiting for
                // typed text.
                process.StandardInput.Close();
                // Stderr is read to the end before WaitForExit, because waiting first could block
                // while the child fills the redirected pipe.
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 3, error);
                Assert.Contains(StringResources.Lookup(2038900091), error);
            }
        }

        [Fact]
        public void HelpPrintsTheUsage()
        {
            Assert.Equal(0, Run(HelpCommand));
            // The whole of stdout must equal the usage text plus one newline, so help prints
            // nothing else.
            Assert.Equal(HelpText.CliUsage(true, false) + stdout.NewLine, stdout.ToString());
            // A leading --unknown ahead of another looked-up word still exits 0, so that option
            // alone does not make a usage error.
            Assert.Equal(0, Run("--unknown", StringResources.Lookup(2038902522)));
        }

        [Fact]
        public void ListingShowsAllFamiliesOrOneFamilysTargets()
        {
            Assert.Equal(0, Run(ListCommand));
            foreach (string type in DocConversionAction.GetAllTypes())
                Assert.Contains(type, stdout.ToString());
            Assert.Contains(string.Join(StringResources.Lookup(2038903988), SecurityInfo.GetPdfCryptoAlgorithms()), stdout.ToString());

            // Clears the shared stdout so that the next assert sees only the second listing.
            stdout.GetStringBuilder().Clear();
            Assert.Equal(0, Run(ListCommand, DocConversionAction.PDF_KEY));
            Assert.Contains(StringResources.Lookup(2038895518), stdout.ToString());
        }

        [Fact]
        public void ListingAnUnknownTypeIsAUsageError()
        {
            Assert.Equal(3, Run(ListCommand, "nosuchtype"));
            Assert.Contains("nosuchtype", stderr.ToString());
        }

        [Fact]
        public void LicenceWithoutLicencePrintsTheIssueAndExits4()
        {
            Assert.Equal(4, Run(LicenseCommand));
            Assert.Contains(StringResources.Lookup(2038905012), stderr.ToString());
            // An extra argument gives 3 even though the bare command gives 4, so the argument
            // count is checked before the licence.
            Assert.Equal(3, Run(LicenseCommand, "extra"));
        }

        [Fact]
        public void ConvertFromTheCommandLineStopsAtTheParser()
        {
            Assert.Equal(3, Run(ConvertCommand, "a.docx"));
            Assert.Contains(StringResources.Lookup(2038901006), stderr.ToString());
        }

        [Fact]
        public void ConvertChecksTheTypeBeforeTheLicence()
        {
            var options = new CommandLineOptions { ToType = "nosuchtype" };
            options.SetSource(CommandKind.Convert);
            // An unknown target type throws CliException from convertFiles. With PDF, the same
            // options pass that check and stop at the licence with 4, which shows that the type is
            // checked first.
            var error = Assert.Throws<TargetInvocationException>(() => RunConvert(options));
            Assert.IsType<CliException>(error.InnerException);

            options.ToType = DocConversionAction.PDF_KEY;
            Assert.Equal(4, RunConvert(options));
            Assert.Contains(StringResources.Lookup(2038905012), stderr.ToString());
        }

        [Fact]
        public void RunOnceReportsOneResultPerFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string first = Path.Combine(folder, "a.txt"), second = Path.Combine(folder, "b.txt");
            File.WriteAllText(first, "a");
            File.WriteAllText(second, "b");
            var entry = new ConversionEntry(delegate { }, delegate { })
            {
                ConversionSource = new ConversionSource { SourceType = ConversionSourceType.ONE_TIME_RUN, SourcePaths = new List<string> { first, second } },
                ConvertToDir = folder,
                ConversionDetail = new ConversionDetail { ConvertFromType = DocConversionAction.PDF_KEY, ConvertToType = "docx" }
            };
            var progress = new RecordingProgress();

            List<OptionValue> results = new List<OptionValue>(entry.RunOnce(progress));

            // The run yields one result per file in source order, each named by its full path.
            // Progress received the same results in the same order and was then told that the run
            // completed.
            Assert.Equal(new[] { first, second }, results.ConvertAll(r => r.GetName()));
            Assert.Equal(results, progress.Reported);
            Assert.True(progress.Completed.IsSet);
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// Progress that records what a run reports, with an event set when the run ends.
    /// </summary>
    internal sealed class RecordingProgress : ConversionEntry.IConversionProgress
    {
        /// <summary>
        /// Entries are added in the order ReportProgress(OptionValue) is called; the overload that
        /// takes a list of files records nothing.
        /// </summary>
        public readonly List<OptionValue> Reported = new List<OptionValue>();
        public readonly ManualResetEventSlim Completed = new ManualResetEventSlim();

        public CancellationToken Token => CancellationToken.None;

        public void ReportProgress(IList<string> files)
        {
        }

        public void ReportProgress(OptionValue result)
        {
            Reported.Add(result);
        }

        public void ReportCompleted()
        {
            Completed.Set();
        }
    }
}
