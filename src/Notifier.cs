/*
 * Static hub for UndoRecord notifications. Handlers are kept in one multicast delegate that
 * Subscribe and Unsubscribe update without locks, and Raise calls every current handler in the
 * order they subscribed.
 */
using System;
using System.Threading;

public static class Notifier {
	private static Action<UndoRecord> handlers;

	public static void Subscribe(Action<UndoRecord> handler) {
		Action<UndoRecord> current = handlers;
		Action<UndoRecord> previous;
		// Compare-and-swap loop: it retries if another thread changed handlers between the read
		// and the swap, so no concurrent subscription is lost.
		do {
			previous = current;
			Action<UndoRecord> combined = (Action<UndoRecord>)global::System.Delegate.Combine(previous, handler);
			current = Interlocked.CompareExchange(ref handlers, combined, previous);
		} while (current != previous);
	}

	public static void Unsubscribe(Action<UndoRecord> handler) {
		Action<UndoRecord> current = handlers;
		Action<UndoRecord> previous;
		do {
			previous = current;
			Action<UndoRecord> remaining = (Action<UndoRecord>)global::System.Delegate.Remove(previous, handler);
			current = Interlocked.CompareExchange(ref handlers, remaining, previous);
		} while (current != previous);
	}

	internal static void Raise(UndoRecord record) {
		// Copying the field to a local first means a concurrent unsubscribe cannot set it to null
		// between the check and the call.
		Action<UndoRecord> action = handlers;
		if (action != null) {
			action(record);
		}
	}
}
