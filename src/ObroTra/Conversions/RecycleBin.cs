/*
 * Recycles files through the Visual Basic file API and then finds and restores recycle-bin items
 * through late-bound calls on the Shell.Application COM object. Send deletes the file, checks that
 * it is really gone, and then calls Find with a deletion-time floor to get the item's path inside
 * the bin. Restore takes that path back, asks the shell to restore the item, and moves the file
 * itself if the shell does not. Both shell searches run inside RunSta, which runs the work on a
 * fresh single-threaded apartment thread, blocks until it ends, and rethrows any failure on the
 * caller's thread.
 */
using System;
using System.IO;
using System.Threading;
using log4net;

namespace ObroTra.Conversions
{
    /// <summary>
    /// Moves files to and from the Windows recycle bin via the shell.
    /// </summary>
    public static class RecycleBin
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RecycleBin));
        /// <summary>
        /// True when the file lives on a fixed drive and can be recycled.
        /// </summary>
        /// <param name="file">full path of the file</param>
        /// <returns>true when the file can be recycled</returns>
        public static bool CanRecycle(string file)
        {
            try
            {
                string root = Path.GetPathRoot(Path.GetFullPath(file));
                // A missing root or one starting with two backslashes (a UNC share such as
                // \\server\share) is rejected before DriveInfo is asked, so network paths always
                // give false.
                if (string.IsNullOrEmpty(root) || root.StartsWith(@"\\", StringComparison.Ordinal))
                {
                    return false;
                }
                return new DriveInfo(root).DriveType == DriveType.Fixed;
            }
            catch (Exception ex)
            {
                // Any failure, such as an invalid path or an unreadable drive, is treated as not
                // recyclable rather than passed to the caller.
                Log.Debug("Could not determine whether " + file + " can be recycled.", ex);
                return false;
            }
        }

        /// <summary>
        /// Moves the file to the recycle bin.
        /// </summary>
        /// <param name="file">full path of the file</param>
        /// <param name="problem">message when the file could not be recycled</param>
        /// <returns>full path of the recycled file, empty when it was not found in the bin, null when it could not be recycled</returns>
        public static string Send(string file, out string problem)
        {
            problem = null;
            // The floor is one minute before the call, which gives slack against the time the
            // shell records. A call at 10:00:30 accepts items deleted at 09:59:30 or later.
            DateTime before = DateTime.Now.AddMinutes(-1);
            try
            {
                // With AllDialogs the shell may show its own prompts. ThrowException turns a user
                // cancel into an exception, so a cancel also ends in the catch below and returns
                // null with a message.
                Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(file,
                    Microsoft.VisualBasic.FileIO.UIOption.AllDialogs,
                    Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin,
                    Microsoft.VisualBasic.FileIO.UICancelOption.ThrowException);
            }
            catch (Exception ex)
            {
                Log.Warn("Sending " + file + " to the recycle bin failed.", ex);
                problem = ex.Message;
                return null;
            }
            // DeleteFile can return without throwing while the file is still in place. Checking
            // the path covers that case, so null always means the file was not recycled.
            if (File.Exists(file))
            {
                problem = "The file was not moved to the recycle bin.";
                return null;
            }
            try
            {
                // Find gives null when nothing matches. Mapping that to empty lets callers tell
                // "recycled but not located" (empty) apart from "not recycled" (null).
                return Find(file, before) ?? string.Empty;
            }
            catch (Exception ex)
            {
                Log.Warn("The recycled file of " + file + " could not be located in the recycle bin.", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Locates the recycle-bin item that holds the file deleted just now.
        /// </summary>
        /// <param name="file">original full path of the deleted file</param>
        /// <param name="deletedAfter">lower bound for the deletion time</param>
        /// <returns>full path of the recycled file</returns>
        public static string Find(string file, DateTime deletedAfter)
        {
            return RunSta(() =>
            {
                // Trailing backslashes are trimmed on both sides of the comparison below, so a
                // drive root "C:\" is compared as "C:".
                string folder = Path.GetDirectoryName(Path.GetFullPath(file)).TrimEnd('\\');
                string name = Path.GetFileName(file);
                string stem = Path.GetFileNameWithoutExtension(file);
                string ext = Path.GetExtension(file);

                object shell = Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application"));
                object root = shell.GetType().InvokeMember("NameSpace",
                    System.Reflection.BindingFlags.InvokeMethod, null, shell, new object[] { 10 });

                string best = null;
                DateTime bestDeleted = DateTime.MinValue;
                foreach (object item in (System.Collections.IEnumerable)root.GetType().InvokeMember("Items",
                    System.Reflection.BindingFlags.InvokeMethod, null, root, null))
                {
                    // The property named by StringResources.Lookup is read as the item's original
                    // folder. Items from any other folder are skipped.
                    string originPath = (string)item.GetType().InvokeMember("ExtendedProperty",
                        System.Reflection.BindingFlags.InvokeMethod, null, item, new object[] { StringResources.Lookup(2038926577) });
                    if (!string.Equals((originPath ?? string.Empty).TrimEnd('\\'), folder, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    string label = (string)item.GetType().InvokeMember("Name",
                        System.Reflection.BindingFlags.GetProperty, null, item, null);
                    string full = (string)item.GetType().InvokeMember("Path",
                        System.Reflection.BindingFlags.GetProperty, null, item, null);
                    // A label matches either the full file name or, when the shell hides
                    // extensions, the bare stem plus the same extension on the item's Path. For
                    // report.docx, the label "report" with a Path ending in .docx matches.
                    if (!string.Equals(label, name, StringComparison.OrdinalIgnoreCase)
                        && !(string.Equals(label, stem, StringComparison.OrdinalIgnoreCase)
                            && string.Equals(Path.GetExtension(full), ext, StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }
                    DateTime deleted;
                    try
                    {
                        deleted = Convert.ToDateTime(item.GetType().InvokeMember("ExtendedProperty",
                            System.Reflection.BindingFlags.InvokeMethod, null, item, new object[] { "System.Recycle.DateDeleted" }));
                    }
                    catch (Exception)
                    {
                        // An unreadable deletion date counts as now, so such an item passes the
                        // floor and is treated as the newest candidate.
                        deleted = DateTime.Now;
                    }
                    // The >= keeps the latest qualifying deletion, and for equal times the item
                    // enumerated later wins. bestDeleted starts at MinValue, so the first
                    // qualifying item is always taken.
                    if (deleted >= deletedAfter && deleted >= bestDeleted)
                    {
                        bestDeleted = deleted;
                        best = full;
                    }
                }
                return best;
            });
        }

        /// <summary>
        /// Pulls a file back out of the recycle bin and puts it at the given original path.
        /// </summary>
        /// <param name="binPath">full path of the recycled file</param>
        /// <param name="originalPath">path the file is restored to</param>
        /// <returns>null when the file was restored, otherwise an error message</returns>
        public static string Restore(string binPath, string originalPath)
        {
            try
            {
                return RunSta(() =>
                {
                    object shell = Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application"));
                    object bin = shell.GetType().InvokeMember("NameSpace",
                        System.Reflection.BindingFlags.InvokeMethod, null, shell, new object[] { 10 });

                    object item = null;
                    foreach (object candidate in (System.Collections.IEnumerable)bin.GetType().InvokeMember("Items",
                        System.Reflection.BindingFlags.InvokeMethod, null, bin, null))
                    {
                        string full = (string)candidate.GetType().InvokeMember("Path",
                            System.Reflection.BindingFlags.GetProperty, null, candidate, null);
                        // The bin item must match binPath exactly, ignoring case, which is the
                        // path returned by Send or Find.
                        if (string.Equals(full, binPath, StringComparison.OrdinalIgnoreCase))
                        {
                            item = candidate;
                            break;
                        }
                    }
                    if (item == null)
                    {
                        return Localizer.Translate("The file is no longer in the recycle bin.");
                    }

                    // If the shell verb does not put the file back, it is moved there directly.
                    try
                    {
                        // A failed verb is only logged. The polling and the direct move below
                        // still decide the outcome.
                        item.GetType().InvokeMember("InvokeVerbEx",
                            System.Reflection.BindingFlags.InvokeMethod, null, item, new object[] { "Restore" });
                    }
                    catch (Exception ex)
                    {
                        Log.Debug("InvokeVerbEx could not restore the recycled item.", ex);
                    }
                    // Polls up to 30 times at 100 ms, about three seconds, for the shell to put
                    // the file back at originalPath.
                    for (int wait = 0; wait < 30 && !File.Exists(originalPath); wait++)
                    {
                        Thread.Sleep(100);
                    }
                    if (File.Exists(originalPath))
                    {
                        return null;
                    }
                    // When the file is neither at originalPath nor at binPath, it is treated as
                    // already gone from the bin.
                    if (!File.Exists(binPath))
                    {
                        return Localizer.Translate("The file is no longer in the recycle bin.");
                    }
                    // Recreates the target folder in case it was removed after the delete.
                    // File.Move throws if originalPath exists by now, and that exception comes
                    // back as the message from the catch below.
                    Directory.CreateDirectory(Path.GetDirectoryName(originalPath));
                    File.Move(binPath, originalPath);
                    return null;
                });
            }
            catch (Exception ex)
            {
                Log.Warn("Restoring " + originalPath + " from the recycle bin failed.", ex);
                // Exceptions from inside RunSta arrive wrapped, but the wrapper keeps the inner
                // message, so the caller sees the original text.
                return ex.Message;
            }
        }

        /// <summary>
        /// Runs work on a new STA thread and blocks the caller until it ends, because the shell COM
        /// calls need that apartment. The result and any exception are captured in the closure and
        /// are safe to read after Join.
        /// </summary>
        private static T RunSta<T>(Func<T> work)
        {
            T result = default(T);
            Exception error = null;
            Thread worker = new Thread(() =>
            {
                try
                {
                    result = work();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            worker.SetApartmentState(ApartmentState.STA);
            worker.Start();
            worker.Join();
            if (error != null)
            {
                // Rethrows on the calling thread as InvalidOperationException with the same
                // message, keeping the original exception as the inner exception.
                throw new InvalidOperationException(error.Message, error);
            }
            return result;
        }
    }
}
