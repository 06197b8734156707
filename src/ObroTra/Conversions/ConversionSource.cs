/*
 * Describes what a conversion reads: a set of paths, whether they are watched folders or a
 * collection of files and folders, and whether subfolders count. GetSingleDir gives the one folder
 * used for naming and matching entries, and GetAllDirectoriesOrFiles expands the paths for
 * watching and for a full run. For folder watches the expansion yields folders, not files; for
 * collections it yields files, opening any folder in the list.
 */
using ObroTra.Utils;

using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace ObroTra.Conversions
{
    [System.Serializable]
    public class ConversionSource
    {
        public ConversionSource()
        {
            
        }

        public ConversionSourceType SourceType { get; set; }

        public List<string> SourcePaths { get; set; }

        public bool Recurse { get; set; }

        // The watched folder when there is a single one; files and collections have none.
        public string GetSingleDir()
        {
            switch (SourceType)
            {
                case ConversionSourceType.DIRECTORY_WATCH:
                    // An empty list gives null, as does every source that is not a folder watch.
                    return SourcePaths.Count > 0 ? SourcePaths[0] : null;
                default:
                    return null;
            }
        }

        public List<string> GetAllDirectoriesOrFiles(string fileMask = "*")
        {
            var result = new List<string>();
            if (!Recurse)
            {
                List<string> finalResult = new List<string>();
                if (SourceType == ConversionSourceType.DIRECTORY_WATCH)
                {
                    foreach (string fileName in SourcePaths)
                    {
                        // Each watched folder is listed whatever the mask, as in the recursive
                        // branch; without recursion there are no subfolders to match it against.
                        finalResult.Add(fileName);
                    }

                }
                else
                {
                    // A collection is a list of files; a folder inside it gets its content.
                    foreach (string fileName in SourcePaths)
                    {
                        if (FileHelper.IsDirectory(fileName))
                            finalResult.AddRange(Directory.GetFiles(fileName, fileMask));
                        else
                            finalResult.Add(fileName);
                    }
                }
                return finalResult;
            }

            if (SourceType == ConversionSourceType.DIRECTORY_WATCH)
            {
                foreach (string fileName in SourcePaths)
                {
                    result.Add(fileName);
                    // Each watched folder is followed by all its subfolders whose names fit the
                    // mask; files are not listed.
                    result.AddRange(Directory.GetDirectories(fileName, fileMask, SearchOption.AllDirectories));
                }
            }
            else
            {
                // Folders inside a collection reach their content too (recursively).
                foreach (string fileName in SourcePaths)
                {
                    if (FileHelper.IsDirectory(fileName))
                        result.AddRange(Directory.GetFiles(fileName, fileMask, SearchOption.AllDirectories));
                    else
                        result.Add(fileName);
                }
            }

            return result;
        }

        private bool FitsMask(
            string sFileName,
            string sFileMask)
        {
            // Turns a file mask into a pattern: dots are escaped first, so the dot of the inserted
            // .* is not escaped again, then * becomes .* and ? any one character. Example: *.pdf
            // becomes .*[.]pdf; the pattern is not anchored, so it matches when that text occurs
            // anywhere in the path.
            Regex mask = new Regex(sFileMask.Replace(".", "[.]").Replace("*", ".*").Replace('?', '.'));
            return mask.IsMatch(sFileName);
        }
    }
}
