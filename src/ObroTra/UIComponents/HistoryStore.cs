/*
 * Keeps conversion history as an append-only file of one JSON record per line, and mirrors in
 * memory the latest record for each kind and id. Save serializes a record, replaces its in-memory
 * entry and queues the line. A one-shot timer then appends the queued lines in one batch. Load
 * replays the file so that later lines override earlier ones, prunes by age, row count and size,
 * and rewrites the file when anything was dropped or superseded. One lock guards all state for
 * both the public methods and the timer callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ObroTra.Utils;
using log4net;
using Newtonsoft.Json;

namespace ObroTra.UIComponents
{
    public sealed class HistoryStore
    {
        /// <summary>
        /// 50 &lt;&lt; 20 is 52,428,800 bytes, the default cap on the file size.
        /// </summary>
        public const long MaxBytes = 50L << 20;

        private static readonly ILog Log = LogManager.GetLogger(typeof(HistoryStore));
        private static readonly Encoding utf8 = new UTF8Encoding(false);

        private readonly string path;
        private readonly object gate = new object();
        /// <summary>
        /// Keyed by kind, a newline and id, so a later record with the same pair replaces the
        /// earlier one; the newline keeps kind and id from running together.
        /// </summary>
        private readonly Dictionary<string, CacheEntry> live = new Dictionary<string, CacheEntry>();
        /// <summary>
        /// Serialized lines saved since the last successful append; their records are already in
        /// live.
        /// </summary>
        private readonly List<string> pending = new List<string>();
        /// <summary>
        /// Created disarmed (due time -1) and armed only by Write.
        /// </summary>
        private readonly Timer flush;
        /// <summary>
        /// True from arming the timer until the next Flush, so the first line written after a
        /// failed append arms it again.
        /// </summary>
        private bool flushArmed;
        /// <summary>
        /// Rises with every record loaded or written; compaction writes lines in this order, and
        /// rows with equal times are ordered by it.
        /// </summary>
        private long sequence;
        /// <summary>
        /// Tracked size of the file in bytes, which Flush uses to decide when to compact.
        /// </summary>
        private long length;

        /// <summary>
        /// Internal hooks that replace the clock used for age pruning and the size cap used for
        /// compaction.
        /// </summary>
        internal Func<DateTime> UtcNowSource = () => DateTime.UtcNow;
        internal long MaxFileBytes = MaxBytes;

        public HistoryStore(string path)
        {
            this.path = path;
            flush = new Timer(Flush, null, -1, -1);
        }

        public static string DefaultPath => Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "DocProcessorComponent", "history.db");

        public SessionHistory Load()
        {
            var store = new SessionHistory();
            lock (gate)
            {
                live.Clear();
                sequence = 0;
                var records = 0;
                try
                {
                    if (File.Exists(path))
                    {
                        foreach (var line in File.ReadLines(path, utf8))
                        {
                            // Counts every line, blank and unparsable ones included, so a gap
                            // between this count and live.Count shows the file holds lines that
                            // can be dropped.
                            records++;

                            var record = Parse(line);
                            if (record == null)
                            {
                                continue;
                            }

                            // Two bytes are added per line for its line ending.
                            live[record.Kind + "\n" + record.Id] = new CacheEntry { Json = line, Record = record, Sequence = sequence++, ByteCount = utf8.GetByteCount(line) + 2 };
                        }

                        length = new FileInfo(path).Length;
                    }
                }
                catch (System.Exception e)
                {
                    Log.Warn("Reading the run history failed.", e);
                    live.Clear();
                    // Nothing was read, so the unread file is not rewritten from the empty list.
                    records = 0;
                }

                // Prune(true) always runs first. The file is rewritten when it pruned anything
                // or when duplicate or unparsable lines were skipped. Example: 10 lines holding 7
                // distinct keys give 10 > 7, so the file is rewritten with 7 lines.
                if (Prune(true) || records > live.Count)
                {
                    Compact();
                }

                // Session records come out newest first; the row records below come out oldest
                // first, with ties kept in write order.
                foreach (var entry in live.Values.Where(r => r.Record.Kind == HistoryRecord.SessionKind).OrderByDescending(r => r.Record.At))
                {
                    store.GetSessions().Add(new ConversionSession(entry.Record.Id, entry.Record.At, entry.Record.Origin));
                }

                foreach (var entry in live.Values.Where(r => r.Record.Kind == HistoryRecord.RowKind).OrderBy(r => r.Record.At).ThenBy(r => r.Sequence))
                {
                    store.GetHistoryRows().Add(entry.Record.ToRow());
                }
            }

            return store;
        }

        public void Save(ConversionSession session)
        {
            Write(new HistoryRecord { Kind = HistoryRecord.SessionKind, Id = session.Id, At = session.Started, Origin = session.Origin });
        }

        public void Save(HistoryRow row)
        {
            Write(HistoryRecord.Of(row));
        }

        void Write(HistoryRecord record)
        {
            // Null properties are left out of the stored line.
            var line = JsonConvert.SerializeObject(record, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            lock (gate)
            {
                live[record.Kind + "\n" + record.Id] = new CacheEntry { Json = line, Record = record, Sequence = sequence++, ByteCount = utf8.GetByteCount(line) + 2 };
                pending.Add(line);

                // Only the first line queued since the last flush arms the timer, so writes within
                // the next 1.5 seconds share one append rather than pushing the flush back.
                if (!flushArmed)
                {
                    flushArmed = true;
                    flush.Change(1500, -1);
                }
            }
        }

        /// <summary>
        /// Appends all queued lines at once and may compact afterwards; callers can also call it
        /// directly to write queued lines without waiting for the timer.
        /// </summary>
        public void Flush()
        {
            lock (gate)
            {
                flushArmed = false;
                if (pending.Count == 0)
                {
                    return;
                }

                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    var text = string.Join("\n", pending) + "\n";
                    File.AppendAllText(path, text, utf8);
                    length += utf8.GetByteCount(text);
                    // Queued lines are cleared only after the append succeeds, so a failed append
                    // keeps them for the next Flush call.
                    pending.Clear();

                    var bytes = live.Values.Sum(l => l.ByteCount);
                    // Compacts when the file passes the cap or when more than about half of it is
                    // superseded or pruned lines. Example: live entries of 10 MiB and a 22 MiB
                    // file give 22 > 2 × 10 + 1, so it compacts.
                    if (length > MaxFileBytes || length > 2 * bytes + 1024 * 1024)
                    {
                        // Prunes in memory without the one-day rule, then rewrites the file from
                        // what is left.
                        Prune(false);
                        Compact();
                    }
                }
                catch (System.Exception e)
                {
                    Log.Warn("Writing the run history failed.", e);
                }
            }
        }

        /// <summary>
        /// The sequence counter keeps running; a timer that is already armed later finds nothing
        /// queued and returns.
        /// </summary>
        public void Clear()
        {
            lock (gate)
            {
                pending.Clear();
                live.Clear();
                length = 0;
                try
                {
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
                catch (System.Exception e)
                {
                    Log.Warn("Clearing the run history failed.", e);
                }
            }
        }

        /// <summary>
        /// Prunes live in memory only and reports whether any entry was removed; Compact writes the
        /// file. Records of any kind older than 90 days are removed first.
        /// </summary>
        bool Prune(bool drop)
        {
            // Rows and sessions are stamped in local time, so the clock is compared in local time too.
            var now = UtcNowSource().ToLocalTime();
            var count = live.Count;

            foreach (var key in live.Where(pair => now - pair.Value.Record.At > TimeSpan.FromDays(90)).Select(pair => pair.Key).ToList())
            {
                live.Remove(key);
            }

            DropOldRows(drop, now);

            // The size budget starts with all non-row records and then adds rows from newest to
            // oldest.
            var kept = live.Values.Where(l => l.Record.Kind != HistoryRecord.RowKind).Sum(l => l.ByteCount);
            var seen = 0;
            foreach (var pair in live.Where(p => p.Value.Record.Kind == HistoryRecord.RowKind).OrderByDescending(p => p.Value.Record.At).ThenByDescending(p => p.Value.Sequence).ToList())
            {
                kept += pair.Value.ByteCount;
                seen++;
                // kept also grows for removed rows. So once a row passes 50,000 rows or three
                // quarters of the cap (39,321,600 bytes with the default), every older row is
                // removed as well.
                if (seen > 50000 || kept > MaxFileBytes * 3 / 4)
                {
                    live.Remove(pair.Key);
                }
            }

            // Runs again because rows trimmed above may have held the Download value that kept an
            // older row alive.
            DropOldRows(drop, now);
            return live.Count != count;
        }

        /// <summary>
        /// Only removes entries. When drop is true, row records older than one day are removed
        /// unless their Request equals a non-empty Download of some live row record.
        /// </summary>
        void DropOldRows(bool drop, DateTime now)
        {
            var downloads = new HashSet<string>(
                live.Values.Where(l => l.Record.Kind == HistoryRecord.RowKind).Select(l => l.Record.Download).Where(d => !string.IsNullOrEmpty(d)));

            foreach (var key in live.Where(p => drop
                && p.Value.Record.Kind == HistoryRecord.RowKind
                && now - p.Value.Record.At > TimeSpan.FromDays(1)
                && (p.Value.Record.Request == null || !downloads.Contains(p.Value.Record.Request))).Select(p => p.Key).ToList())
            {
                live.Remove(key);
            }
        }

        /// <summary>
        /// Writes the live lines in sequence order to a side file, swaps it in for the history file
        /// and rereads its size; failures are logged and leave length unchanged.
        /// </summary>
        void Compact()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));

                var temp = path + ".new";
                // Stored Json is written as it was, so records are not serialized again.
                File.WriteAllLines(temp, live.Values.OrderBy(l => l.Sequence).Select(l => l.Json), utf8);

                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                File.Move(temp, path);
                length = new FileInfo(path).Length;
            }
            catch (System.Exception e)
            {
                Log.Warn("Compacting the run history failed.", e);
            }
        }

        /// <summary>
        /// Returns null for blank lines, invalid JSON, a missing Id or a kind other than the two
        /// used here, so Load skips such lines.
        /// </summary>
        static HistoryRecord Parse(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                return null;
            }

            try
            {
                var record = JsonConvert.DeserializeObject<HistoryRecord>(line);
                return record == null || record.Id == null || (record.Kind != HistoryRecord.RowKind && record.Kind != HistoryRecord.SessionKind) ? null : record;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Timer callback; it runs on a thread-pool thread and takes the same lock as the other
        /// methods.
        /// </summary>
        void Flush(object _)
        {
            Flush();
        }

        /// <summary>
        /// Json is the exact stored line; ByteCount is its size plus the line ending.
        /// </summary>
        private sealed class CacheEntry
        {
            public string Json;
            public HistoryRecord Record;
            public long Sequence;
            public long ByteCount;
        }
    }
}
