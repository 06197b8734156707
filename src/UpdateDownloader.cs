/*
 * Downloads an update package over HTTP into a fresh temporary subfolder, checks its SHA-256 hash,
 * and copies one named program file out of the zip. DownloadAndExtract drives the steps in order:
 * Download, ComputeSha256, then Extract. If any step throws, it deletes the whole subfolder, so
 * only a complete, verified result stays on disk. Errors surface as ProcessingException with an
 * ErrorKind, and cancellation and progress come from caller callbacks polled during the copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Linq;
using System.Security.Cryptography;
using System.IO.Compression;

/// <summary>
/// 负责更新安装包/便携包的 HTTP 下载与校验。
public static class UpdateDownloader
{
    /// 返回临时目录下存放更新下载的根目录。
    public static string GetDefaultDownloadPath()
    {
        return Path.Combine(Path.GetTempPath(), "ObroTraConverterUpdate");
    }

    /// <summary>
    /// 下载并校验更新包。返回解压出的主程序路径。
    /// </summary>
    public static string DownloadAndExtract(
        UpdateEntry info,
        string root,
        string userAgent,
        Action<long, long> progress,
        Func<bool> cancel)
    {
        // This check runs before any folder is created, so bad input leaves nothing behind.
        // info.Url is the download address, info.Size the fallback length and info.Sha256 the
        // expected hash.
        if (info == null || string.IsNullOrWhiteSpace(info.Url))
        {
            throw new ProcessingException(ErrorKind.DownloadFailed, StringResources.Lookup(2038765318), null);
        }

        // Takes the first 12 of the 32 hex digits of a new GUID, so each call writes into its own
        // subfolder under root.
        string directory = Path.Combine(root, Guid.NewGuid().ToString("N").Substring(0, 12));
        Directory.CreateDirectory(directory);
        try
        {
            string packagePath = Path.Combine(directory, "package.zip");
            Download(info.Url, packagePath, userAgent, info.Size, progress, cancel);

            string actual = ComputeSha256(packagePath);
            // ComputeSha256 yields lowercase hex, and this comparison trims the expected value and
            // ignores case, so an uppercase or space-padded Sha256 still matches. A null Sha256
            // becomes empty and never matches.
            if (!string.Equals(actual, (info.Sha256 ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase))
            {
                throw new ProcessingException(ErrorKind.Sha256Mismatch, StringResources.Lookup(2038765389), null);
            }

            // Extract returns the path of the copied program file, not a folder. The zip is
            // deleted afterwards, so only that file remains.
            string extractDir = Extract(packagePath, directory);
            File.Delete(packagePath);
            return extractDir;
        }
        catch
        {
            // Removes the partial or unverified download. A failed delete is ignored, so the
            // caller sees the original exception, rethrown with its stack.
            try { Directory.Delete(directory, true); } catch (Exception) { }
            throw;
        }
    }

    /// <summary>
    /// 流式下载文件并报告进度。
    /// </summary>
    static void Download(string url, string destinationPath, string userAgent, long fallbackTotal, Action<long, long> progress, Func<bool> cancel)
    {
        try
        {
            WebRequest request = WebRequest.Create(url);
            // Timeout bounds getting the response and ReadWriteTimeout bounds each stream read.
            // Both are 30 seconds, and non-HTTP requests get only the first.
            request.Timeout = 30000;
            HttpWebRequest http = request as HttpWebRequest;
            if (http != null)
            {
                http.UserAgent = string.IsNullOrWhiteSpace(userAgent) ? "ObroTraConverter-Updater/2.0" : userAgent;
                http.AllowAutoRedirect = true;
                http.ReadWriteTimeout = 30000;
            }

            using (WebResponse response = request.GetResponse())
            using (Stream input = response.GetResponseStream())
            using (FileStream output = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // ContentLength is -1 when the server sends no length, so the caller's size is
                // used instead. If that is also 0, progress reports a total of 0.
                long total = response.ContentLength > 0 ? response.ContentLength : fallbackTotal;
                byte[] buffer = new byte[81920];
                long copied = 0;
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Polled once per chunk, after the read and before the write. A cancel
                    // therefore stops within one 80 KB block, and the caller's cleanup removes the
                    // partial file.
                    if (cancel != null && cancel())
                    {
                        throw new ProcessingException(ErrorKind.Cancelled, StringResources.Lookup(2038765529), null);
                    }
                    output.Write(buffer, 0, read);
                    copied += read;
                    if (progress != null)
                    {
                        progress(copied, total);
                    }
                }
            }
        }
        catch (ProcessingException)
        {
            // Rethrown unchanged so that a Cancelled error is not rewrapped as DownloadFailed by
            // the handler below.
            throw;
        }
        catch (Exception ex)
        {
            throw new ProcessingException(ErrorKind.DownloadFailed, StringResources.Lookup(2038765561) + ex.Message, ex);
        }
    }

    public static string ComputeSha256(string path)
    {
        using (SHA256 sha = SHA256.Create())
        using (FileStream stream = File.OpenRead(path))
        {
            return string.Concat(sha.ComputeHash(stream).Select(b => b.ToString("x2")));
        }
    }

    /// <summary>
    /// 从更新包里定位主程序并解压到目标目录。
    /// </summary>
    static string Extract(string archivePath, string directory)
    {
        using (ZipArchive archive = ZipFile.OpenRead(archivePath))
        {
            // Matches on the last path segment only, so the program file is found at any folder
            // depth in the archive.
            List<ZipArchiveEntry> candidates = archive.Entries
                .Where(e => string.Equals(Path.GetFileName(e.FullName), StringResources.Lookup(2038764578), StringComparison.OrdinalIgnoreCase))
                .ToList();
            if (candidates.Count == 0)
            {
                throw new ProcessingException(ErrorKind.FileNotFound, StringResources.Lookup(2038764559), null);
            }

            // Picks the shallowest match by counting separators, so "X" (0) wins over "bin/X" (1).
            // OrderBy is stable, so ties keep archive order.
            ZipArchiveEntry executable = candidates.OrderBy(e => e.FullName.Count(c => c == '/' || c == '\\')).First();
            string executablePath = Path.Combine(directory, StringResources.Lookup(2038764578));
            using (Stream input = executable.Open())
            using (FileStream output = new FileStream(executablePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                input.CopyTo(output);
            }
            return executablePath;
        }
    }

    /// 通过外壳打开指定路径，工作目录为其所在目录。
    public static void OpenPath(string executablePath)
    {
        System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo(executablePath);
        info.UseShellExecute = true;
        info.WorkingDirectory = Path.GetDirectoryName(executablePath);

        System.Diagnostics.Process.Start(info);
    }

    /// 清理超过一天的旧更新临时目录。
    public static void DeleteStaleDirectories(string root, DateTime now)
    {
        try
        {
            if (!Directory.Exists(root))
            {
                return;
            }
            foreach (string directory in Directory.GetDirectories(root))
            {
                // Each folder is handled on its own, so one locked folder does not stop the rest.
                // With the outer handler also swallowing listing errors, this method never throws.
                try
                {
                    // GetLastWriteTime returns local time, so now should be local too. A folder
                    // last written 25 hours earlier is deleted; one written 23 hours earlier is
                    // kept.
                    if (now - Directory.GetLastWriteTime(directory) > TimeSpan.FromDays(1))
                    {
                        Directory.Delete(directory, true);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        catch (Exception)
        {
        }
    }
}
