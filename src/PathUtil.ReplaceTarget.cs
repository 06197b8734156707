using System;
using System.IO;

public static partial class PathUtil
{
    /// <summary>
    /// Puts a file that is already in the target format at the output path by copying it; the
    /// source stays. Nothing happens when both paths name the same file.
    /// </summary>
    public static void ReplaceTarget(string inputFile, string outputFile, string toType)
    {
        if (string.Equals(Path.GetFullPath(inputFile), Path.GetFullPath(outputFile),
            Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
        {
            return;
        }
        File.Copy(inputFile, outputFile, true);
    }
}
