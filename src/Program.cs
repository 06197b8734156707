/*
 * Starts command-line mode with logging set up and auto-flushing UTF-8 writers, without a byte
 * order mark, for stdout and stderr. It hands these to CliRunner with a token that a background
 * input reader cancels.
 */
using ObroTra.Cli;
using System;
using System.IO;
using System.Text;
using System.Threading;

/// <summary>
/// 无界面命令行程序入口。
/// </summary>
public static class Program
{
    public static int RunCli(string[] args)
    {
        Startup.ConfigureLogging();
        UTF8Encoding encoding = new UTF8Encoding(false);
        StreamWriter stdout = new StreamWriter(Console.OpenStandardOutput(), encoding) { AutoFlush = true };
        StreamWriter stderr = new StreamWriter(Console.OpenStandardError(), encoding) { AutoFlush = true };
        var cancel = new CancellationTokenSource();
        StartInputWatcher(cancel);
        return new CliRunner(stdout, stderr, CommandFactory.LoadProductInfo, cancel.Token, null).Run(args);
    }

    /// <summary>
    /// 在后台线程监听控制台输入，收到取消命令时取消操作。
    /// </summary>
    private static void StartInputWatcher(CancellationTokenSource cancel)
    {
        var thread = new Thread(delegate()
        {
            string line;
            // Reads until standard input closes. Matching trims and ignores case, and repeated
            // CANCEL lines only cancel again.
            while ((line = Console.ReadLine()) != null)
            {
                if (string.Equals(line.Trim(), "CANCEL", StringComparison.OrdinalIgnoreCase))
                {
                    cancel.Cancel();
                }
            }
        });
        // Marked as background so this blocked reader does not keep the process alive after Run
        // returns.
        thread.IsBackground = true;
        thread.Name = "CliInputWatcher";
        thread.Start();
    }
}
