using System;

/// <summary>
/// Tells whether a type looked up by name is available at run time.
/// </summary>
internal static class TypeAvailability
{
    // Looked up once and cached.
    private static readonly bool m_bAvailable;

    /// <summary>
    /// Runs once. A type that is not found and any exception during lookup both count as
    /// unavailable.
    /// </summary>
    static TypeAvailability()
    {
        try
        {
            m_bAvailable = Type.GetType(StringTable.epw(2071037361)) != null;
        }
        catch
        {
            // treated as unavailable if the lookup fails
            m_bAvailable = false;
        }
    }

    public static bool IsAvailable()
    {
        return m_bAvailable;
    }
}
