/// <summary>
/// The image type in an icon or cursor file header.
/// </summary>
public enum ResourceType
{
    Icon = 1,
    Cursor = 2
}
