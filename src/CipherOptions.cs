/// <summary>
/// Marks the parameters a cipher is initialized with (key bytes, or an IV around inner
/// parameters).
/// </summary>
internal interface CipherOptions
{
}
