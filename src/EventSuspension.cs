/*
 * Keeps one process-wide count of nested suspensions and notifies subscribers only when it changes
 * state. Suspend raises the event when the count goes from 0 to 1. The last scope's Dispose raises
 * it again when the count returns to 0. Each scope lowers the count once, however often it is
 * disposed. Handlers are added and removed with compare-exchange loops, so concurrent
 * subscriptions do not overwrite each other.
 */
using System;
using System.Threading;

/// <summary>
/// Counts nested suspensions and raises a notification when suspension starts or ends.
/// </summary>
public static class EventSuspension
{
	private static int suspendCount;
	private static EventHandler changed;

	public static void AddChangedHandler(EventHandler handler)
	{
		EventHandler current = changed;
		EventHandler expected;
		do
		{
			expected = current;
			EventHandler combined = (EventHandler)Delegate.Combine(expected, handler);
			// Retries if another thread replaced the delegate between reading it and swapping in
			// the combined one.
			current = Interlocked.CompareExchange(ref changed, combined, expected);
		}
		while (current != expected);
	}

	public static void RemoveChangedHandler(EventHandler handler)
	{
		EventHandler current = changed;
		EventHandler expected;
		do
		{
			expected = current;
			EventHandler remaining = (EventHandler)Delegate.Remove(expected, handler);
			current = Interlocked.CompareExchange(ref changed, remaining, expected);
		}
		while (current != expected);
	}

	public static bool IsSuspended()
	{
		return Volatile.Read(ref suspendCount) > 0;
	}

	public static IDisposable Suspend()
	{
		if (Interlocked.Increment(ref suspendCount) == 1)
		{
			// The event is raised with a null sender and empty arguments.
			changed?.Invoke(null, EventArgs.Empty);
		}
		return new SuspendScope();
	}

	private sealed class SuspendScope : IDisposable
	{
		private bool disposed;

		public void Dispose()
		{
			if (disposed)
				return;
			disposed = true;
			if (Interlocked.Decrement(ref suspendCount) == 0)
			{
				changed?.Invoke(null, EventArgs.Empty);
			}
		}
	}
}
