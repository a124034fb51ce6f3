/*
 * Keeps an ordered list of caret trackers and raises added and removed events for each change. It
 * finds the tracker nearest to a given id, wrapping around the ends. Only trackers that report a
 * single line take part in those searches. Handlers are stored in two delegate fields that are
 * updated without locks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

public sealed class MarkerCollection
{
	private readonly TextBuffer host;

	private DiagnosticHandler removedHandler;

	private DiagnosticHandler addedHandler;

	private List<CaretTracker> items = new List<CaretTracker>();

	internal MarkerCollection(TextBuffer scene, TextBuffer2 node)
	{
		host = scene;
	}

	public void AddRemovedHandler(DiagnosticHandler handler)
	{
		DiagnosticHandler current = removedHandler;
		DiagnosticHandler previous;
		// Retries until no other thread has replaced the delegate between the read and the swap,
		// so concurrent subscriptions are not lost.
		do
		{
			previous = current;
			DiagnosticHandler value = (DiagnosticHandler)Delegate.Combine(previous, handler);
			current = Interlocked.CompareExchange(ref removedHandler, value, previous);
		}
		while (current != previous);
	}

	public void RemoveRemovedHandler(DiagnosticHandler handler)
	{
		DiagnosticHandler current = removedHandler;
		DiagnosticHandler previous;
		do
		{
			previous = current;
			DiagnosticHandler value = (DiagnosticHandler)Delegate.Remove(previous, handler);
			current = Interlocked.CompareExchange(ref removedHandler, value, previous);
		}
		while (current != previous);
	}

	public void AddAddedHandler(DiagnosticHandler handler)
	{
		DiagnosticHandler current = addedHandler;
		DiagnosticHandler previous;
		do
		{
			previous = current;
			DiagnosticHandler value = (DiagnosticHandler)Delegate.Combine(previous, handler);
			current = Interlocked.CompareExchange(ref addedHandler, value, previous);
		}
		while (current != previous);
	}

	public void RemoveAddedHandler(DiagnosticHandler handler)
	{
		DiagnosticHandler current = addedHandler;
		DiagnosticHandler previous;
		do
		{
			previous = current;
			DiagnosticHandler value = (DiagnosticHandler)Delegate.Remove(previous, handler);
			current = Interlocked.CompareExchange(ref addedHandler, value, previous);
		}
		while (current != previous);
	}

	public ReadOnlyCollection<CaretTracker> GetItems()
	{
		// The wrapper is over the live list, so later additions and removals show through it.
		return new ReadOnlyCollection<CaretTracker>(items);
	}

	public TextBuffer GetHost()
	{
		return host;
	}

	public void ToggleItem(CellPosition e)
	{
		CaretTracker tracker = new CaretTracker(GetHost(), e);
		Type type = tracker.GetType();
		for (int i = 0; i < items.Count; i++)
		{
			CaretTracker existing = items[i];
			// An existing tracker is removed instead of adding a new one when its column equals
			// the position's RowIndex, it is toggleable, and its runtime type matches.
			if (existing.GetColumn() == e.RowIndex && existing.IsToggleable() && existing.GetType() == type)
			{
				items.RemoveAt(i);
				OnRemoved(new DiagnosticArgs(existing));
				return;
			}
		}
		items.Add(tracker);
		OnAdded(new DiagnosticArgs(tracker));
	}

	public void AddItem(CaretTracker e)
	{
		items.Add(e);
		OnAdded(new DiagnosticArgs(e));
	}

	public void RemoveItem(CaretTracker e)
	{
		items.Remove(e);
		OnRemoved(new DiagnosticArgs(e));
	}

	public void RemoveWhere(Predicate<CaretTracker> match)
	{
		for (int i = 0; i < items.Count; i++)
		{
			CaretTracker tracker = items[i];
			if (match(tracker))
			{
				// Decrementing i after the removal keeps the element that moved into slot i from
				// being skipped.
				items.RemoveAt(i--);
				OnRemoved(new DiagnosticArgs(tracker));
			}
		}
	}

	public bool ContainsId(int id)
	{
		for (int i = 0; i < items.Count; i++)
		{
			if (items[i].GetColumn() == id)
			{
				return true;
			}
		}
		return false;
	}

	public void Clear()
	{
		foreach (CaretTracker item in items)
		{
			// Removal events fire while the items are still in the list, and the list is emptied
			// only afterwards.
			OnRemoved(new DiagnosticArgs(item));
		}
		items.Clear();
	}

	public CaretTracker FindLowestMatch(Predicate<CaretTracker> match)
	{
		if (items.Count < 1)
		{
			return null;
		}
		CaretTracker tracker = null;
		for (int i = 0; i < items.Count; i++)
		{
			// The strict comparison keeps the first of several trackers that share the lowest
			// column.
			if (match(items[i]) && items[i].GetSingleLine() && (tracker == null || items[i].GetColumn() < tracker.GetColumn()))
			{
				tracker = items[i];
			}
		}
		return tracker;
	}

	public CaretTracker FindHighestMatch(Predicate<CaretTracker> match)
	{
		if (items.Count < 1)
		{
			return null;
		}
		CaretTracker tracker = null;
		for (int i = 0; i < items.Count; i++)
		{
			if (match(items[i]) && items[i].GetSingleLine() && (tracker == null || items[i].GetColumn() > tracker.GetColumn()))
			{
				tracker = items[i];
			}
		}
		return tracker;
	}

	private bool MatchAll(CaretTracker _)
	{
		return true;
	}

	public CaretTracker FindNextAfter(int id)
	{
		return FindNextAfterMatching(id, MatchAll);
	}

	public CaretTracker FindNextAfterMatching(int id, Predicate<CaretTracker> match)
	{
		if (items.Count == 0)
		{
			return null;
		}
		// The lowest match is the wrap-around result, used when no match lies after id. Example:
		// columns 3, 7 and 10 give 7 for id 5 and give 3 for id 12. With no single-line match the
		// result is null.
		CaretTracker tracker = FindLowestMatch(match);
		foreach (CaretTracker item in items)
		{
			if (match(item) && item.GetSingleLine() && item.GetColumn() > id)
			{
				// Replaces the candidate if this one is closer, or if the candidate is still the
				// wrapped value at or before id.
				if (item.GetColumn() < tracker.GetColumn() || tracker.GetColumn() <= id)
				{
					tracker = item;
				}
			}
		}
		return tracker;
	}

	public CaretTracker FindPreviousBefore(int id)
	{
		return FindPreviousBeforeMatching(id, MatchAll);
	}

	public CaretTracker FindPreviousBeforeMatching(int id, Predicate<CaretTracker> match)
	{
		if (items.Count == 0)
		{
			return null;
		}
		// The highest match is the wrap-around result when nothing lies before id. Example:
		// columns 3, 7 and 10 give 7 for id 9 and give 10 for id 2.
		CaretTracker tracker = FindHighestMatch(match);
		foreach (CaretTracker item in items)
		{
			if (match(item) && item.GetSingleLine() && item.GetColumn() < id)
			{
				if (item.GetColumn() > tracker.GetColumn() || tracker.GetColumn() >= id)
				{
					tracker = item;
				}
			}
		}
		return tracker;
	}

	protected void OnRemoved(DiagnosticArgs asset)
	{
		removedHandler?.Invoke(this, asset);
	}

	protected void OnAdded(DiagnosticArgs asset)
	{
		addedHandler?.Invoke(this, asset);
	}
}
