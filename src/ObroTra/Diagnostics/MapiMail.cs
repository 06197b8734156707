/*
 * Opens the mail program's compose window through Simple MAPI's MAPISendMailW, filled with a
 * subject, a body, an optional recipient and attachments. SendAsync runs Send on its own STA
 * thread and completes a task with the MailResult. Send builds a MapiMessage and copies the
 * recipient and attachment arrays into unmanaged memory with Pack, which records each block in the
 * freed list. Its finally block hands every recorded block to Free, so the strings and the blocks
 * are released whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using ObroTra.BaseTools;
using log4net;

namespace ObroTra.Diagnostics
{
    /// <summary>
    /// Puts a message and its files in front of the mail program's compose window, and leaves the sending to the
    /// user. Nothing is sent here, so a problem report is never sent more than once and nobody notices the
    /// program spending time on the network.
    /// </summary>
    public static class MapiMail
    {
        /// <summary>
        /// These are values from the Simple MAPI header: MAPI_TO, MAPI_LOGON_UI, MAPI_DIALOG,
        /// SUCCESS_SUCCESS and MAPI_USER_ABORT.
        /// </summary>
        private const int RecipientTo = 1;
        private const int LogonUI = 0x1;
        private const int Dialog = 0x8;
        private const int Success = 0;
        private const int UserAbort = 1;

        private static readonly ILog log = LogManager.GetLogger(typeof(MapiMail));

        /// <summary>
        /// Goes on a thread of its own, because the call does not come back until the compose window is closed again.
        /// </summary>
        public static Task<MailResult> SendAsync(string to, string subject, string body,
            IList<string> attachmentPaths)
        {
            TaskCompletionSource<MailResult> finished = new TaskCompletionSource<MailResult>();
            // Send catches every exception, so SetResult always runs and the task always
            // completes.
            Thread thread = new Thread(() => finished.SetResult(Send(to, subject, body, attachmentPaths)))
            {
                // A background thread, so closing the program does not wait for an open compose
                // window.
                IsBackground = true
            };
            thread.SetApartmentState(ApartmentState.STA);  // what the mail window expects of its caller.
            thread.Start();

            return finished.Task;
        }

        private static MailResult Send(string to, string subject, string body, IList<string> attachmentPaths)
        {
            // Each entry holds a block's address, its element type and its count, which is what
            // Free needs to release the strings inside.
            List<Tuple<IntPtr, Type, int>> freed = new List<Tuple<IntPtr, Type, int>>();
            try
            {
                MapiMessage message = new MapiMessage { Subject = subject, Body = body };

                // With no recipient given, the message carries none and RecipientCount stays zero.
                if (!string.IsNullOrWhiteSpace(to))
                {
                    RecipientDescriptor recipient = new RecipientDescriptor
                    {
                        RecipientClass = RecipientTo,
                        Name = to.Trim(),
                        Address = Constants.MailRecipent + to.Trim()
                    };
                    message.Recipients = Pack(new[] { recipient }, freed);
                    message.RecipientCount = 1;
                }

                if (attachmentPaths != null && attachmentPaths.Count > 0)
                {
                    AttachmentDescriptor[] attachments = new AttachmentDescriptor[attachmentPaths.Count];
                    for (int i = 0; i < attachments.Length; i++)
                    {
                        attachments[i] = new AttachmentDescriptor
                        {
                            Position = -1,  // the user decides where it sits in the text.
                            PathName = attachmentPaths[i],
                            FileName = Path.GetFileName(attachmentPaths[i])
                        };
                    }
                    message.Files = Pack(attachments, freed);
                    message.FileCount = attachments.Length;
                }

                // LogonUI lets the mail program ask for a login if it needs one, and Dialog shows
                // the compose window instead of sending; the call blocks until that window is
                // closed.
                int result = SendMail(IntPtr.Zero, IntPtr.Zero, message, LogonUI | Dialog, 0);
                log.Info("The mail program answered with " + result);

                if (result == Success) return MailResult.Sent;
                if (result == UserAbort) return MailResult.Cancelled;
                // Any other return code, like any exception below, counts as Unavailable.
                return MailResult.Unavailable;
            }
            catch (Exception ex)
            {
                log.Info("The mail program could not be reached: " + ex.GetType().Name + ": " + ex.Message);
                return MailResult.Unavailable;
            }
            finally
            {
                foreach (Tuple<IntPtr, Type, int> block in freed) Free(block);
            }
        }

        private static IntPtr Pack<T>(T[] items, List<Tuple<IntPtr, Type, int>> freed) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            // One contiguous block holds all the items, because the API reads them as an array;
            // item i sits at the pointer plus i times the struct size.
            IntPtr pointer = Marshal.AllocHGlobal(size * items.Length);
            for (int i = 0; i < items.Length; i++)
            {
                // fDeleteOld is false because the fresh memory holds no earlier strings to
                // release.
                Marshal.StructureToPtr(items[i], new IntPtr(pointer.ToInt64() + i * size), false);
            }

            // The block is recorded straight after it is filled, so the caller's finally frees it
            // even if a later step throws.
            freed.Add(Tuple.Create(pointer, typeof(T), items.Length));
            return pointer;
        }

        private static void Free(Tuple<IntPtr, Type, int> block)
        {
            int size = Marshal.SizeOf(block.Item2);
            for (int i = 0; i < block.Item3; i++)
            {
                // Frees the strings inside, which the caller's own allocations do not take account of.
                Marshal.DestroyStructure(new IntPtr(block.Item1.ToInt64() + i * size), block.Item2);
            }
            // The strings are freed first and the block last; freeing the block first would leave
            // nothing to find the strings by.
            Marshal.FreeHGlobal(block.Item1);
        }

        // The Unicode entry point.
        [DllImport("MAPI32.DLL", EntryPoint = "MAPISendMailW", CharSet = CharSet.Unicode)]
        private static extern int SendMail(IntPtr session, IntPtr hwnd, [In] MapiMessage message, int flags,
            int reserved);

        #region MAPISendMail

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private sealed class MapiMessage
        {
            public int Reserved;
            public string Subject;
            public string Body;
            public string MessageType;
            public string DateReceived;
            public string ConversationId;
            public int Flags;
            public IntPtr Originator;            // RecipientDescriptor*
            public int RecipientCount;
            public IntPtr Recipients;            // RecipientDescriptor*
            public int FileCount;
            public IntPtr Files;                 // AttachmentDescriptor*
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct AttachmentDescriptor
        {
            public int Reserved;
            public int Flags;
            public int Position;
            public string PathName;
            public string FileName;
            public IntPtr FileType;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RecipientDescriptor
        {
            public int Reserved;
            public int RecipientClass;
            public string Name;
            public string Address;
            public int EntryIdSize;
            public IntPtr EntryId;
        }

        #endregion
    }
}
