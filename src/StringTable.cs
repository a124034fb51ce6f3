// Stand-in for the program's hidden string store. The real class and its text are not part of
// these sources; this one decodes nothing. Every key comes back as "_" and its digits, so each
// hidden string stays distinct and is a valid XML name.
using System.Globalization;

internal static class StringTable
{
	public static string Get(int id)
	{
		return "_" + id.ToString(CultureInfo.InvariantCulture);
	}

	public static string epw(int id)
	{
		return Get(id);
	}

	public static string GetString(int id)
	{
		return Get(id);
	}

	public static string LookupString(int id)
	{
		return Get(id);
	}

	public static string GetResourceString(int id)
	{
		return Get(id);
	}
}
