using System;
using System.IO;

public static partial class PathUtil
{
    /// <summary>
    /// Lock and temporary files that office programs leave beside open documents.
    /// </summary>
    public static bool IsTemporaryFile(string path)
    {
        string name = Path.GetFileName(path);
        return name.StartsWith("~$", StringComparison.Ordinal)
            || name.StartsWith(".~lock.", StringComparison.Ordinal)
            || name.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The folder of path below root, e.g. root C:\In and C:\In\a\b\x.docx give a\b; empty when the
    /// file is not below root or root is null.
    /// </summary>
    public static string GetRelativeSubdirectory(string root, string path)
    {
        string dir = Path.GetDirectoryName(path);
        if (string.IsNullOrEmpty(root) || dir == null) return string.Empty;
        string prefix = root.TrimEnd('\\', '/');
        if (!dir.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return string.Empty;
        string rest = dir.Substring(prefix.Length);
        if (rest.Length > 0 && rest[0] != '\\' && rest[0] != '/') return string.Empty;
        return rest.TrimStart('\\', '/');
    }
}
