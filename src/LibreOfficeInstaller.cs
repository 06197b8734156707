/*
 * Installs LibreOffice for this user into the program's own folder, where LibreOffice.Find looks
 * for it, finds that copy and removes it. This build knows no download server for the package,
 * so an install reports its start and then fails before anything is written.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

public static class LibreOfficeInstaller
{
    public enum InstallEventKind
    {
        Started,
        Progress
    }

    /// <summary>The package for this PC; its size is not known without the server.</summary>
    public sealed class Package
    {
        public long Size { get; }
    }

    public sealed class InstallProgress
    {
        private readonly InstallEventKind kind;
        private readonly long total;
        private readonly long downloaded;

        public InstallProgress(InstallEventKind kind, long total, long downloaded)
        {
            this.kind = kind;
            this.total = total;
            this.downloaded = downloaded;
        }

        public InstallEventKind GetKind() => kind;

        public long GetTotalBytes() => total;

        public long GetDownloadedBytes() => downloaded;
    }

    private static string Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        StringResources.Lookup(2038909646), "LibreOffice");

    public static Package ForThisPc()
    {
        return new Package();
    }

    /// <summary>The soffice program of the copy installed for this user, or null.</summary>
    public static string InstalledSoffice()
    {
        string soffice = Path.Combine(Folder, "program", Path.DirectorySeparatorChar == '\\' ? "soffice.exe" : "soffice");
        return File.Exists(soffice) ? soffice : null;
    }

    public static void Remove()
    {
        if (Directory.Exists(Folder))
        {
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>A null package means the one for this PC.</summary>
    public static Task<string> InstallAsync(IProgress<InstallProgress> progress, CancellationToken cancel, Package package)
    {
        return Task.Run(new Func<string>(() =>
        {
            progress?.Report(new InstallProgress(InstallEventKind.Started, (package ?? ForThisPc()).Size, 0L));
            cancel.ThrowIfCancellationRequested();
            throw new WebException("The LibreOffice download server cannot be reached: this build knows no address for it.", WebExceptionStatus.NameResolutionFailure);
        }), cancel);
    }
}
