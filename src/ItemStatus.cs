/// <summary> State of a folding range. </summary>
public enum ItemStatus
{
	Collapsed,
	Expanded,
	Selected,
	PartiallySelected
}
