/*
 * Holds one conversion run's id, start time and origin as read-only values set once in the
 * constructor; the constants are the origin values the program uses.
 */
using System;

namespace ObroTra.UIComponents
{
    /// <summary>
    /// One conversion run: its id, when it was started and <see cref="Origin"/>, what opened it.
    /// </summary>
    public sealed class ConversionSession
    {
        /// <summary>The Quick Convert panel's run.</summary>
        public const string FromQuickConvert = "quick";

        /// <summary>A right-click entry's run.</summary>
        public const string FromExplorer = "explorer";

        /// <summary>The "Convert files" dialog's run.</summary>
        public const string FromConvertFiles = "convertfiles";

        /// <summary>A folder watch's run.</summary>
        public const string FromFolderWatches = "watches";

        public ConversionSession(string id, DateTime started, string origin)
        {
            Id = id;
            Started = started;
            // A null origin becomes an empty string, so Origin is never null. Any other value,
            // including one not among the constants, is kept as given.
            Origin = origin ?? string.Empty;
        }

        /// <summary>The id the run was created with.</summary>
        public string Id { get; }

        /// <summary>When the run was created.</summary>
        public DateTime Started { get; }

        /// <summary>What opened the run.</summary>
        public string Origin { get; }
    }
}
