/*
 * Tests the update path. A manifest built by hand is given to UpdateChecker.CheckForUpdates
 * through a fetch function, and the entry it picks is downloaded by UpdateDownloader from a local
 * HttpListener, checked against its SHA-256 and unpacked. Settings kept in a temp folder record
 * the manifest and the check time. One fact gives a wrong hash, and one passes null for the fetch
 * function to see the error recorded.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading.Tasks;
using ObroTra.Updates;
using Xunit;

namespace ObroTraConverter.Tests
{
    /// <summary>
    /// Updates (job V5): the manifest is checked, the update picked, and its package downloaded
    /// from a server that the test runs on 127.0.0.1, verified and extracted. Hidden manifest keys
    /// read as h plus their ids.
    /// </summary>
    public class UpdateTests
    {
        /// <summary>
        /// The file the package puts under bin/, named by a looked-up id.
        /// </summary>
        private static readonly string Program = StringResources.Lookup(2038764578);

        /// <summary>
        /// Keys are written as the letter h plus a number. Only the version, url and hash come from
        /// the arguments.
        /// </summary>
        private static string Manifest(string version, string url, string sha256)
        {
            // format version, body, revision, groups; channel and edition are the label's defaults
            return "{\"h2038763888\":2,\"h2038763986\":{\"h2038765074\":7,\"h2038765060\":{\"app\":{\"h2038764333\":{\"h2038909411\":"
                + "{\"h2038765112\":\"" + version + "\",\"h2038765138\":\"" + url + "\",\"h2038765128\":\"" + sha256 + "\"}}}}}}";
        }

        /// <summary>Serves body to at most count requests, and stops after 30 seconds.</summary>
        private static string Serve(byte[] body, int count)
        {
            // Binding to port 0 lets the system choose a free port, which is released and then
            // used for the HttpListener prefix.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // Closing the listener at once could cut off the last response, so it stays open
            // until the time limit.
            Task.Run(() =>
            {
                // The loop blocks on GetContext, answers each request with the whole body and its
                // length, and ends after count requests.
                for (int i = 0; i < count; i++)
                {
                    HttpListenerContext context = listener.GetContext();
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            Task.Delay(TimeSpan.FromSeconds(30)).ContinueWith(t => listener.Close());
            return "http://127.0.0.1:" + port + "/package.zip";
        }

        private static byte[] Package()
        {
            var memory = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after the archive is disposed, which is when
            // the ZIP's central directory is written, so ToArray comes after both usings.
            using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(zip.CreateEntry("bin/" + Program).Open()))
                writer.Write("new program");
            return memory.ToArray();
        }

        [Fact]
        public void UpdateIsPickedDownloadedVerifiedAndExtracted()
        {
            byte[] package = Package();
            string folder = ServicesTests.NewFolder(), root = Path.Combine(folder, "downloads");
            // The hash is 64 uppercase hex characters of the package's SHA-256, given to the
            // manifest.
            string sha256 = string.Concat(SHA256.Create().ComputeHash(package).Select(b => b.ToString("X2")));
            string manifest = Manifest("9.1", Serve(package, 1), sha256);
            var label = new DocumentLabel { Tag = new SemanticVersion(1, 0, 0) };
            UpdateSettings settings = UpdateSettings.Load(folder);

            // The fetch function ignores the address and returns the manifest. Version 9.1 is
            // newer than the label's 1.0.0, so Pending is set and is then downloaded.
            UpdateCheckResult result = UpdateChecker.CheckForUpdates(label, settings, address => manifest, DateTime.UtcNow);
            string program = UpdateDownloader.DownloadAndExtract(result.Pending, root, label.BuildLabel(), null, null);

            Assert.Equal(new SemanticVersion(9, 1, 0), result.Pending.GetVersion());
            Assert.Equal(manifest, UpdateSettings.Load(folder).LastManifest);
            // For a label already at 9.1.0 there is no cached update, but the cached latest entry
            // is still there.
            Assert.Null(UpdateChecker.GetCachedUpdate(new DocumentLabel { Tag = new SemanticVersion(9, 1, 0) }, settings));
            Assert.NotNull(UpdateChecker.GetCachedLatest(new DocumentLabel { Tag = new SemanticVersion(9, 1, 0) }, settings));
            Assert.Equal("new program", File.ReadAllText(program));
            // Backdating the extract folder by two days makes DeleteStaleDirectories remove it.
            Directory.SetLastWriteTime(Path.GetDirectoryName(program), DateTime.Now.AddDays(-2));
            UpdateDownloader.DeleteStaleDirectories(root, DateTime.Now);
            Assert.Empty(Directory.GetDirectories(root));
        }

        [Fact]
        public void AWrongHashFailsAndLeavesNothingBehind()
        {
            string root = ServicesTests.NewFolder();
            // A hash of 64 zeros cannot match the package, so the download must throw
            // Sha256Mismatch and leave no folder under root.
            var entry = new UpdateEntry { Url = Serve(Package(), 1), Sha256 = new string('0', 64) };

            var error = Assert.Throws<ProcessingException>(() => UpdateDownloader.DownloadAndExtract(entry, root, null, null, null));

            Assert.Equal(ErrorKind.Sha256Mismatch, error.Kind);
            Assert.Empty(Directory.GetDirectories(root));
        }

        [Fact]
        public void WithoutANetworkTheCheckFailsAndIsRecorded()
        {
            var settings = UpdateSettings.Load(ServicesTests.NewFolder());

            // With null for the fetch function, the error names the second manifest URL, Latest
            // stays null and LastCheckUtc stays unset, so a check is still due.
            UpdateCheckResult result = UpdateChecker.CheckForUpdates(new DocumentLabel(), settings, null, DateTime.UtcNow);

            Assert.Contains(UpdateChecker.ManifestUrls[1], result.ErrorMessage);
            Assert.True(result.HasError());
            Assert.Null(result.Latest);
            Assert.Null(settings.LastCheckUtc);
            Assert.True(UpdateChecker.IsCheckDue(settings, DateTime.UtcNow));
        }
    }
}
