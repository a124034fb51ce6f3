/// <summary>
/// The 32-bit FNV-1a hash of a string's UTF-16 code units.
/// </summary>
internal static class Fnv1aHasher
{
    public static uint Hash(string s)
    {
        uint hash = 0u;
        if (s != null)
        {
            hash = 2166136261u;
            for (int i = 0; i < s.Length; i++)
            {
                hash = (hash ^ s[i]) * 16777619u;
            }
        }
        return hash;
    }
}
