/// <summary>
/// Named entry whose ReadFlagByte always returns 2; the name is set freely.
/// </summary>
internal sealed class BitmapResourceEntry : ByteStatusBase {
   private string name;

   public string GetName() {
      return name;
   }

   public void SetName(string value) {
      name = value;
   }

   public override byte ReadFlagByte() {
      return 2;
   }
}
