/*
 * Decides what happens to an original after it has been converted. Handle reads the chosen
 * after-converting action and stops early when none is set. It then runs CheckOutputs, so the
 * original is touched only when every output exists, has bytes and is not the original itself. The
 * recycle action goes to MoveToBin and any other action to MoveToFolder; each returns an
 * UndoRecord on success, or null with a note. Every failure, exceptions included, ends as a null
 * record with a readable note, and Notifier is raised only for a record that exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ObroTra.BaseTools.Rules.Actions;
using ObroTra.Utils;
using log4net;

namespace ObroTra.Conversions
{
    public static class SourceFiles
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SourceFiles));

        public static UndoRecord Handle(string source, ConversionDetail options,
            IList<string> outputs, out string note)
        {
            note = null;
            string action = NameLookup.FindName(options?.AfterConverting);
            // No action means there is nothing to do, so the note stays null and there is nothing
            // to report.
            if (action == null || action == Constants.NoAction) return null;

            try
            {
                string problem = CheckOutputs(source, outputs);
                if (problem != null)
                {
                    note = problem;
                    log.Warn("Kept " + source + ": " + problem);
                    return null;
                }

                UndoRecord record;
                // Any action that is not the recycle action is treated as a move to the originals
                // folder.
                if (action == Constants.RecycleAction)
                    record = MoveToBin(source, outputs, out note);
                else
                    record = MoveToFolder(source, options.AfterConvertingFolder, outputs, out note);

                if (record != null) Notifier.Raise(record);
                return record;
            }
            catch (Exception ex)
            {
                log.Warn("Could not deal with the source file " + source + ".", ex);
                note = ex.Message;
                return null;
            }
        }

        private static string CheckOutputs(string source, IList<string> outputs)
        {
            if (!File.Exists(source)) return "The source file has gone.";
            if (outputs == null || outputs.Count == 0) return "The conversion produced no output.";

            string full = Path.GetFullPath(source);
            foreach (string output in outputs)
            {
                // The paths are compared as full paths and without regard to case, so
                // "C:\Docs\a.pdf" and "c:\docs\.\A.PDF" count as the same file; moving the source
                // in that case would take the only converted copy with it.
                if (string.Equals(Path.GetFullPath(output), full, StringComparison.OrdinalIgnoreCase))
                    return "The output path is the source path itself.";

                FileInfo proof = new FileInfo(output);
                // A zero-length output is treated like a missing one, so a failed write never
                // costs the user the original.
                if (!proof.Exists || proof.Length == 0)
                    return "The output file " + Path.GetFileName(output) + " is missing or empty.";
            }
            return null;
        }

        private static UndoRecord MoveToBin(string source, IList<string> outputs, out string note)
        {
            note = null;
            if (!RecycleBin.CanRecycle(source))
            {
                note = "The file is not reachable as a normal drive: " + source;
                log.Warn("Kept " + source + ": " + note);
                return null;
            }

            string reason;
            string bin = RecycleBin.Send(source, out reason);
            if (bin == null)
            {
                note = reason;
                return null;
            }

            log.Info("Sent " + source + " to the Recycle Bin.");
            return UndoRecord.CreateRecycled(source, outputs, bin);
        }

        private static UndoRecord MoveToFolder(string source, string folder,
            IList<string> outputs, out string note)
        {
            note = null;
            if (string.IsNullOrWhiteSpace(folder))
            {
                note = "No folder was given for the originals.";
                return null;
            }

            // Trailing backslashes are trimmed on both sides, so "C:\Docs\" and "C:\Docs" compare
            // as equal; moving a file into the folder it is already in would change nothing.
            string folderFull = Path.GetFullPath(folder).TrimEnd('\\');
            string sourceFolder = Path.GetDirectoryName(Path.GetFullPath(source)).TrimEnd('\\');
            if (string.Equals(folderFull, sourceFolder, StringComparison.OrdinalIgnoreCase))
            {
                note = "The originals folder is the folder the file is already in: " + folder;
                return null;
            }

            Directory.CreateDirectory(folder);
            // The target name is worked out and passed to FileUtil.Remember before the move
            // happens; if File.Move throws, Handle turns the exception into the note.
            string target = FileHelper.GetAvailableFilename(Path.Combine(folder, Path.GetFileName(source)));
            FileUtil.Remember(target);
            File.Move(source, target);
            log.Info("Moved " + source + " to " + target);
            return UndoRecord.Create(source, outputs, target);
        }
    }
}
