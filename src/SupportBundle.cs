/*
 * Builds a support zip for a failed conversion: the feedback text, the document bytes and source
 * files, recent LibreOffice logs, an environment report, and a manifest of what was added.
 * CreateReportArchive drives the process, and the text builders catch their own exceptions, so a
 * failed probe becomes a line of text. MakeUniqueName keeps entry names unique per zip folder.
 * AddFileEntry turns an unreadable file into a note rather than a failed export.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using ObroTra.BaseTools.Rules.Actions;
using ObroTra.Conversions.Engines;

public static class SupportBundle
{
    public static string GetTempFolderPath()
    {
        return Path.Combine(Path.GetTempPath(), "ObroTraConversionFailures");
    }

    public static string GetTempStagingPath()
    {
        return Path.Combine(Path.GetTempPath(), "ZendaZa");
    }

    public static string GetAppDataPath()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObroTra");
    }

    /// <summary>
    /// The ID is the local time to the second plus four upper-case hex characters from a new GUID,
    /// so reports made in the same second still differ.
    /// </summary>
    public static string CreateReportId()
    {
        return "support-" + DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) +
               "-" + Guid.NewGuid().ToString("N").Substring(0, 4).ToUpperInvariant();
    }

    public static string WrapForDisplay(string reportId)
    {
        return "ObroTra_" + reportId + "_DocConverter";
    }

    /// <summary>
    /// folder defaults to the temp failure folder and is created if missing. Old .gdfail files are
    /// pruned from the temp failure folder whatever folder is passed. Returns the zip path, named
    /// by WrapForDisplay with no extension.
    /// </summary>
    public static string CreateReportArchive(CipherOptions options, string folder, IEnumerable<string> logFolders, string environmentReport)
    {
        folder = folder ?? GetTempFolderPath();
        Directory.CreateDirectory(folder);
        DeleteOldFailures();
        var archivePath = Path.Combine(folder, WrapForDisplay(options.GetKeyName()));
        // ZipFile.Open in Create mode refuses to overwrite, so a leftover archive with the same
        // name is deleted first.
        if (File.Exists(archivePath)) File.Delete(archivePath);
        var contents = new List<string>();
        using (var zipArchive = ZipFile.Open(archivePath, ZipArchiveMode.Create))
        {
            AddTextEntry(zipArchive, "user_data.json", BuildUserData(options));
            // The document bytes and source files share one name set because they share a folder,
            // so a second a.docx gets a numbered name.
            var entryNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (options.GetRawBytes() != null)
            {
                AddBytesEntry(zipArchive, "大文件/" + MakeUniqueName(entryNames, "转换文档.log"), options.GetRawBytes());
                contents.Add("已保存完整转换文档，避免丢失其他样式排版错误");
            }

            foreach (var sourceFile in options.GetEntries().Where(File.Exists))
            {
                AddFileEntry(zipArchive, "大文件/" + MakeUniqueName(entryNames, Path.GetFileName(sourceFile)), sourceFile);
                contents.Add("已保存完整原文档：" + Path.GetFileName(sourceFile));
            }

            if (options.GetRounds() > 0)
            {
                // GetRounds counts days, and int.MaxValue means no cutoff. Otherwise the cutoff is
                // midnight today minus rounds − 1 days: 1 keeps only today, 3 keeps today and the
                // two days before.
                var startDate = options.GetRounds() == 2147483647
                    ? DateTime.MinValue
                    : DateTime.Today.AddDays(1 - options.GetRounds());
                var logNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var logCount = 0;
                // With no folders given, only the staging folder is searched, and missing folders
                // are skipped. Each folder contributes at most its 200 newest matching files, so
                // the total can exceed 200.
                foreach (var logFolder in (logFolders ?? new[] {GetTempStagingPath()}).Where(Directory.Exists))
                foreach (var fileInfo in new DirectoryInfo(logFolder)
                             .GetFiles("LibreOfficeExec*", SearchOption.TopDirectoryOnly)
                             .Where(item => item.LastWriteTime >= startDate).OrderByDescending(item => item.LastWriteTime)
                             .Take(200))
                {
                    AddFileEntry(zipArchive, "全部LibreOffice日志/" + MakeUniqueName(logNames, fileInfo.Name),
                        fileInfo.FullName);
                    logCount++;
                }

                contents.Add(logCount + " 个 LibreOffice 日志（" +
                             (options.GetRounds() == 2147483647 ? "全部可读日志" : "最近 " + options.GetRounds() + (options.GetRounds() == 1 ? " 天" : " 天")) +
                             StringResources.Lookup(2038896958));
            }

            if (options.IsEnabled())
            {
                // A report passed in by the caller wins, and BuildSupportReport runs only when it
                // is null.
                AddTextEntry(zipArchive, "运行环境与转换器设置.txt", environmentReport ?? BuildSupportReport());
                contents.Add("已保存运行环境与转换器版本/设置信息");
            }

            // Written last because it lists the contents collected above.
            AddTextEntry(zipArchive, "支持包说明.txt", BuildManifest(options, contents));
        }

        return archivePath;
    }

    /// <summary>
    /// The hint is cut to 12 lines here, while BuildUserData stores it in full.
    /// </summary>
    public static string BuildReadme(CipherOptions options)
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("反馈编号：" + options.GetKeyName());
        stringBuilder.AppendLine("转换器：" + GetToolVersion() + "；操作系统：" + GetOsDescription());
        stringBuilder.AppendLine();
        stringBuilder.AppendLine((options.GetSalt() ?? string.Empty).Trim());
        if (!string.IsNullOrWhiteSpace(options.GetHint()))
        {
            stringBuilder.AppendLine();
            stringBuilder.AppendLine(TruncateLines(options.GetHint(), 12));
        }

        stringBuilder.AppendLine();
        stringBuilder.AppendLine("用户数据保存在 " + WrapForDisplay(options.GetKeyName()) + "\\user_data.json，请一次性反馈或发送此目录压缩包。");
        return stringBuilder.ToString();
    }

    private static string BuildUserData(CipherOptions options)
    {
        var stringBuilder = new StringBuilder();
        // Feedback text comes first, then the hint under a marker line, both trimmed. The marker
        // is left out when the hint is blank.
        stringBuilder.AppendLine((options.GetSalt() ?? string.Empty).Trim());
        if (!string.IsNullOrWhiteSpace(options.GetHint()))
        {
            stringBuilder.AppendLine();
            stringBuilder.AppendLine("*** 用户补充 ***");
            stringBuilder.AppendLine(options.GetHint().Trim());
        }

        return stringBuilder.ToString();
    }

    private static string BuildManifest(CipherOptions options, List<string> contents)
    {
        var stringBuilder = new StringBuilder("ObroTra支持包");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine("反馈编号：" + options.GetKeyName());
        stringBuilder.AppendLine("导出时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss zzz", CultureInfo.InvariantCulture));
        stringBuilder.AppendLine("反馈来源：" + (options.Source ?? "未知"));
        stringBuilder.AppendLine("转换器：" + GetToolVersion());
        stringBuilder.AppendLine("操作系统：" + GetOsDescription());
        stringBuilder.AppendLine("运行时：" + RuntimeInformation.FrameworkDescription + StringResources.Lookup(2038902627) +
                                 (Environment.Is64BitProcess ? "64位进程" : "32位进程") + "；进程架构：" +
                                 RuntimeInformation.ProcessArchitecture + StringResources.Lookup(2038896958));
        stringBuilder.AppendLine("区域设置：" + CultureInfo.CurrentCulture.Name + "；界面语言：" +
                                 CultureInfo.CurrentUICulture.Name);
        stringBuilder.AppendLine("设置快照：" + GetLicenseSummary());
        stringBuilder.AppendLine();
        stringBuilder.AppendLine("包含内容：");
        stringBuilder.AppendLine("- 用户与反馈信息：user_data.json" +
                                 (string.IsNullOrWhiteSpace(options.GetHint()) ? string.Empty : "（含补充内容）"));
        foreach (var item in contents) stringBuilder.AppendLine("- " + item);
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Built from Major and Minor, a literal 0, and Revision as the build number. A failing license
    /// check becomes a fixed message instead of an exception.
    /// </summary>
    public static string GetToolVersion()
    {
        var version = typeof(SupportBundle).Assembly.GetName().Version;
        string licenseText;
        try
        {
            licenseText = DocConversionAction.IsLiced() ? "网络版" : "本地版（未联网验证）";
        }
        catch (Exception)
        {
            licenseText = "未获取到授权状态";
        }

        return version.Major + "." + version.Minor + ".0(Build:" + version.Revision + StringResources.Lookup(2038902627) +
               licenseText + StringResources.Lookup(2038896958);
    }

    private static string GetOsDescription()
    {
        return RuntimeInformation.OSDescription.Trim() + StringResources.Lookup(2038902627) +
               RuntimeInformation.OSArchitecture + StringResources.Lookup(2038896958);
    }

    /// <summary>
    /// Never throws: any exception while reading settings becomes a message. The supported-format
    /// list is added only for the Custom edition.
    /// </summary>
    public static string GetLicenseSummary()
    {
        string summary;
        try
        {
            var edition = ConversionSettings.GetEdition();
            var formats = edition == LicenseKind.Custom
                ? StringResources.Lookup(2038902627) + string.Join(", ", ConversionSettings.SupportedFormats.Select(item => item.ToString())) +
                  StringResources.Lookup(2038896958)
                : string.Empty;
            summary = edition.ToString().ToLowerInvariant() + formats + "闲状态池 " + ConversionSettings.GetMaxThreads() + " 个LibreOffice；" +
                      (ConversionSettings.IsEnabled() ? "低功耗等待开启" : "低功耗等待关闭");
        }
        catch (Exception ex)
        {
            summary = "无法读取（" + ex.Message + StringResources.Lookup(2038896958);
        }

        return summary;
    }

    /// <summary>
    /// Adds the settings summary, the LibreOffice location, and each pending failure JSON in
    /// case-insensitive name order with path values scrubbed. An exception partway through appends
    /// a note and keeps what was already built.
    /// </summary>
    public static string BuildSupportReport()
    {
        var stringBuilder = new StringBuilder();
        try
        {
            stringBuilder.AppendLine("转换配置：" + GetLicenseSummary());
            string libreOfficeHome;
            try
            {
                libreOfficeHome = LibreOffice.Find() ?? "缺失";
            }
            catch (Exception ex)
            {
                libreOfficeHome = "未配置或Find()失败（" + ex.Message + StringResources.Lookup(2038896958);
            }

            stringBuilder.AppendLine("LIBREOFFICE_HOME：" + libreOfficeHome);
            if (Directory.Exists(GetAppDataPath()))
                foreach (var failureFile in Directory
                             .GetFiles(GetAppDataPath(),
                                 "LibreOfficeExecuteFailures_*.json").OrderBy(item => item,
                                 StringComparer.OrdinalIgnoreCase))
                {
                    stringBuilder.AppendLine();
                    stringBuilder.AppendLine("*** 未完成的 LibreOffice 请求：" + Path.GetFileName(failureFile) + " ***");
                    stringBuilder.AppendLine(ScrubSensitiveText(File.ReadAllText(failureFile)));
                }
        }
        catch (Exception ex)
        {
            stringBuilder.AppendLine("运行配置快照已截断：" + ex.Message + StringResources.Lookup(2038896958));
        }

        return stringBuilder.ToString();
    }

    internal static string ScrubSensitiveText(string text)
    {
        // Matches a quoted Source, SourcePath, OutputPath or TempDirectory key, in any case,
        // followed by a colon and a quoted non-empty value. The lazy value ends at the next quote,
        // and the whole pair is replaced.
        return Regex.Replace(text, "\\\"(Source|SourcePath|OutputPath|TempDirectory)\\\"\\s*:\\s*\\\".+?\\\"",
            "\"$1\": \"<本机路径已隐藏>\"", RegexOptions.IgnoreCase);
    }

    private static string TruncateLines(string text, int maxLines)
    {
        // CRLF is normalised first so both line-break styles count alike. With a limit of 12, 15
        // lines give 12 lines plus a truncation line.
        var lines = text.Replace("\r\n", "\n").Split('\n');
        return string.Join(Environment.NewLine, lines.Take(maxLines)) +
               (lines.Length > maxLines ? Environment.NewLine + "...（已截断）" : string.Empty);
    }

    /// <summary>
    /// The plain name is tried first. After a case-insensitive collision, numbered variants from 2
    /// upward are built from the original name until the set accepts one, which also records it.
    /// </summary>
    private static string MakeUniqueName(HashSet<string> usedNames, string fileName)
    {
        var candidate = fileName;
        var index = 2;
        while (!usedNames.Add(candidate))
        {
            candidate = Path.GetFileNameWithoutExtension(fileName) + StringResources.Lookup(2038902627) + index +
                        StringResources.Lookup(2038896958) + Path.GetExtension(fileName);
            index++;
        }

        return candidate;
    }

    private static void AddTextEntry(ZipArchive archive, string entryName, string text)
    {
        AddBytesEntry(archive, entryName, Encoding.UTF8.GetBytes(text));
    }

    private static void AddBytesEntry(ZipArchive archive, string entryName, byte[] data)
    {
        using (var stream = archive.CreateEntry(entryName, CompressionLevel.Optimal).Open())
        {
            stream.Write(data, 0, data.Length);
        }
    }

    private static void AddFileEntry(ZipArchive archive, string entryName, string filePath)
    {
        try
        {
            // Sharing read, write and delete lets files still held open elsewhere, such as live
            // logs, be copied.
            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read,
                       FileShare.ReadWrite | FileShare.Delete))
            using (var stream = archive.CreateEntry(entryName, CompressionLevel.Optimal).Open())
            {
                fileStream.CopyTo(stream);
            }
        }
        catch (IOException ex)
        {
            // An IO or access failure adds a text entry with the path and the reason next to the
            // intended name, and the export continues.
            AddTextEntry(archive, entryName + ".未能读取.txt", "无法读取文件：" + filePath + "\r\n原因：" + ex.Message);
        }
        catch (UnauthorizedAccessException accessException)
        {
            AddTextEntry(archive, entryName + ".未能读取.txt", "无法读取文件：" + filePath + "\r\n原因：" + accessException.Message);
        }
    }

    private static void DeleteOldFailures()
    {
        try
        {
            // Deletes .gdfail files whose UTC write time is at least seven days old. Any error,
            // including a missing folder, is ignored and stops the pruning.
            foreach (var fileInfo in new DirectoryInfo(GetTempFolderPath())
                         .GetFiles("*.gdfail").Where(item => DateTime.UtcNow - item.LastWriteTimeUtc >= TimeSpan.FromDays(7)))
                fileInfo.Delete();
        }
        catch (Exception)
        {
        }
    }
}
