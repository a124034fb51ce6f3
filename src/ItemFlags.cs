/// <summary>
/// The error category of a loaded resource record; None means its data was read.
/// </summary>
public enum ItemFlags
{
    None = 0,
    jgl = None,
    InvalidAddress = 1,
    Unavailable = InvalidAddress,
    OutOfBounds = 2,
    Invalid = OutOfBounds,
    jgn = OutOfBounds,
    Unreadable = OutOfBounds,
    Secondary = 3
}
