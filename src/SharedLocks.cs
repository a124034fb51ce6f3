/// <summary>
/// Holds one object shared across the program for lock statements.
/// </summary>
internal static class SharedLocks
{
    public static readonly object SyncRoot = new object();
}
