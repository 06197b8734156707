/*
 * Runs an action on a WPF object's dispatcher thread, either synchronously or by queuing it.
 */
using System;
using System.Windows.Threading;

/// <summary>
/// UI 线程辅助方法。
/// </summary>
static class DispatcherExtensions
{
    /// <summary>
    /// 确保在 UI 线程上执行操作：如果当前线程就是 UI 线程则直接执行，
    /// 否则通过 Dispatcher.Invoke 同步转发。
    /// </summary>
    public static void InvokeOnUi(this DispatcherObject obj, Action action)
    {
        // On the UI thread the action runs inline rather than being queued. Invoke blocks until it
        // finishes.
        if (obj.Dispatcher.CheckAccess())
        {
            action();
        }
        else
        {
            obj.Dispatcher.Invoke(action);
        }
    }

    /// <summary>
    /// 将操作以 BeginInvoke 异步调度到 UI 线程，不阻塞调用方。
    /// </summary>
    public static void BeginInvokeOnUi(this DispatcherObject obj, Action action)
    {
        obj.Dispatcher.BeginInvoke(action);
    }
}
