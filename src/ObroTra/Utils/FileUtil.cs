using System;
using System.Collections.Generic;
using System.IO;

namespace ObroTra.Utils
{
    /// <summary>
    /// Remembers files that the program itself puts in place, so that a folder watch does not take
    /// them for new work.
    /// </summary>
    public static class FileUtil
    {
        private static readonly TimeSpan RecentWindow = TimeSpan.FromMinutes(1);
        private static readonly Dictionary<string, DateTime> remembered = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        public static void Remember(string path)
        {
            lock (remembered)
            {
                remembered[Path.GetFullPath(path)] = DateTime.UtcNow;
            }
        }

        public static bool IsRecent(string path)
        {
            lock (remembered)
            {
                return remembered.TryGetValue(Path.GetFullPath(path), out DateTime at) && DateTime.UtcNow - at < RecentWindow;
            }
        }
    }
}
