using System.Collections.Generic;

/// <summary>
/// Collects what an edit removed (lines and the markers detached with them) so that their events
/// are raised once the edit is complete.
/// </summary>
public struct DrawState
{
	/// <summary> Lines removed by the edit. </summary>
	public List<TextBlock> Entries;

	private List<TextSegment> detached;

	/// <summary> Records a marker detached by the edit. </summary>
	public void Add(TextSegment segment)
	{
		if (detached == null)
			detached = new List<TextSegment>();
		detached.Add(segment);
	}

	/// <summary> Tells each detached marker's handlers that it was removed. </summary>
	public void Flush()
	{
		if (detached == null)
			return;
		foreach (TextSegment segment in detached)
			segment.OnChanged();
		detached = null;
	}
}
