/// <summary>
/// Why a 16-bit image could not be rewritten. Several names share one value.
/// </summary>
public enum ImageErrorCode
{
    InvalidHeader = 1,
    jpx = InvalidHeader,
    UnsupportedFormat,
    TruncatedImage,
    InvalidSegmentTable,
    jpy = InvalidSegmentTable,
    InvalidResourceTable,
    jpt = InvalidResourceTable,
    UnsupportedMemoryFlags,
    jpz = UnsupportedMemoryFlags,
    ImageTooLarge,
    jpw = ImageTooLarge,
    jpu,
    jpv,
    jqa
}
