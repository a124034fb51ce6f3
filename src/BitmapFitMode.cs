/// <summary>
/// How a preview image is sized to the window: the settings store it as 0 to 2.
/// </summary>
public enum BitmapFitMode
{
    ShrinkOnly,
    Fit,
    ActualSize
}
