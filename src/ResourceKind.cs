/// <summary>
/// The media kind found in a resource's data.
/// </summary>
public enum ResourceKind
{
    None,
    Asf,
    Flv,
    Ogg,
    Mp3,
    Wav,
    Avi,
    Mp4,
    M4a,
    ThreeGp,
    Matroska,
    WebM,
    MpegProgramStream,
    MpegTransportStream,
    Midi,
    Unsupported,
    Wave,
    Text,
    AnimatedCursor
}
