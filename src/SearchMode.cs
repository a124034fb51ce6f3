/// <summary> How find/replace reads the search text. </summary>
public enum SearchMode
{
	Normal,
	Wildcard,
	Extended,
	RegularExpression
}
