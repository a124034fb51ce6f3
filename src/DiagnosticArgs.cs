using System;

/// <summary>
/// Event data naming the bookmark a <see cref="MarkerCollection"/> added or removed.
/// </summary>
public sealed class DiagnosticArgs : EventArgs
{
	private readonly CaretTracker item;

	public DiagnosticArgs(CaretTracker item)
	{
		this.item = item;
	}

	public CaretTracker GetItem() { return item; }
}
