/*
 * Passes the command-line arguments of a second start of the program to the first one through a
 * named pipe of the user's own. ClaimPrimary tells a start whether it is the first one for this
 * user. TrySend writes the arguments one per line into the pipe. The first instance's
 * StartListening thread reads them until the sender closes the pipe, then hands them to the
 * callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Text;
using System.Threading;
using log4net;

namespace ObroTra.ShellIntegration
{
    /// <summary>
    /// One quick-convert request goes to the running program, when there is one.
    ///
    /// Opening the shell registration starts the program fresh for every selection, which would show a fresh
    /// window each time. The request goes through a named pipe instead. If there is no listening
    /// program, the request is returned so the caller can start one to deal with it.
    /// </summary>
    public class ConvertRequestChannel
    {
        public const string ShowSwitch = "/show";

        private static readonly ILog log = LogManager.GetLogger(typeof(ConvertRequestChannel));
        /// <summary>
        /// The user's SID in the name gives each user a pipe and a mutex of their own on a shared
        /// machine.
        /// </summary>
        private static readonly string pipeName = "ObroTra_convert_" + CurrentUserId();
        /// <summary>
        /// Held in a static field, so the mutex stays alive and owned for the whole run.
        /// </summary>
        private static Mutex singleton;

        public static bool ClaimPrimary()
        {
            bool first;
            // first is true only when this call created the mutex; any later start for the same
            // user gets false.
            singleton = new Mutex(true, "ObroTra-running-" + pipeName, out first);
            return first;
        }

        /// <returns>True if a running program took the request; false if there is none listening.</returns>
        public static bool TrySend(string[] args)
        {
            try
            {
                // Lets the running program bring its window to the front.
                AllowSetForegroundWindow(-1);
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    // Waits up to ten seconds for a listener; a timeout throws, and the method
                    // then returns false.
                    pipe.Connect(10000);
                    // Disposing the writer flushes it and closes the pipe, which is what ends the
                    // listener's read loop.
                    using (StreamWriter writer = new StreamWriter(pipe, new UTF8Encoding(false)))
                    {
                        foreach (string argument in args) writer.WriteLine(argument);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                log.Warn("The request was not sent to a running program", ex);
                return false;
            }
        }

        public static void StartListening(Action<string[]> onArgs)
        {
            Thread thread = new Thread(() => Listen(onArgs));
            thread.IsBackground = true;
            thread.Name = "ObroTra quick-convert listener";
            thread.Start();
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool AllowSetForegroundWindow(int processId);

        private static void Listen(Action<string[]> onArgs)
        {
            while (true)
            {
                try
                {
                    // The request is a few lines that arrive together. Every user gets a pipe of their own.
                    using (NamedPipeServerStream pipe = new NamedPipeServerStream(pipeName,
                               PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances))
                    {
                        pipe.WaitForConnection();

                        List<string> received = new List<string>();
                        using (StreamReader reader = new StreamReader(pipe, Encoding.UTF8))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null) received.Add(line);
                        }

                        // The callback runs on the listener thread, so it must move any window
                        // work to the UI thread itself; while it runs, no pipe instance is
                        // waiting.
                        onArgs(received.ToArray());
                    }
                }
                catch (Exception ex)
                {
                    log.Error("The quick-convert channel stopped listening", ex);
                    // Any error, including one thrown by the callback, is logged, and the loop
                    // waits a second before opening a new pipe, so a failure that keeps coming
                    // back cannot spin.
                    Thread.Sleep(1000);
                }
            }
        }

        private static string CurrentUserId()
        {
            try
            {
                return WindowsIdentity.GetCurrent().User.Value;
            }
            catch (Exception)
            {
                // Without a SID the user name is used, which still gives each user a separate
                // name.
                return Environment.UserName;
            }
        }
    }
}
