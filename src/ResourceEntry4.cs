/// <summary>
/// Holds a name and bytes set only at construction; null bytes become an empty array, a null name
/// stays null.
/// </summary>
public sealed class ResourceEntry4
{
  private string name;
  private byte[] data;

  public ResourceEntry4(string name, byte[] data)
  {
    this.SetName(name);
    this.SetData(data ?? new byte[0]);
  }

  public string Name() => this.name;

  private void SetName(string value) => this.name = value;

  public byte[] Data() => this.data;

  private void SetData(byte[] value) => this.data = value;
}
