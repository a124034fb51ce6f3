/*
 * Holds one dialog resource entry whose parsed body is a DialogBase. WriteToHandle picks a
 * template class from the first 32-bit value and lets it parse the data. WriteToStream writes it
 * back, and ToString formats the resource name together with the dialog.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

public sealed class DialogTemplate2 : ResourceEntry2
{
  private DialogBase dialog;

  public DialogTemplate2(nint module, nint data, ResourceId type, ResourceId name, ushort language, int size)
      : base(module, data, type, name, language, size)
  {
  }

  public DialogTemplate2()
      : base(IntPtr.Zero, IntPtr.Zero, new ResourceId(Win32Resources.ResourceTypes.RT_DIALOG), new ResourceId(1u), BinaryHelpers.PackedEmpty(), 0)
  {
  }

  public DialogBase GetData()
  {
    return dialog;
  }

  public void SetData(DialogBase newDialog)
  {
    dialog = newDialog;
  }

  internal override nint WriteToHandle(nint module, nint data)
  {
    // A high 16-bit word of 0xFFFF selects DialogTemplate and any other value selects
    // DialogTemplate3; whatever ReadTemplate returns is passed back unchanged.
    if ((uint)Marshal.ReadInt32(data) >> 16 == 65535u)
    {
      dialog = new DialogTemplate();
    }
    else
    {
      dialog = new DialogTemplate3();
    }
    return dialog.ReadTemplate(data);
  }

  internal override void WriteToStream(BinaryWriter writer)
  {
    // Requires dialog to have been set by SetData or WriteToHandle first.
    dialog.WriteTemplate(writer);
  }

  public override string ToString()
  {
    StringBuilder stringBuilder = new StringBuilder();
    stringBuilder.AppendFormat(StringTable.LookupString(2071037228), GetResourceName().IsOrdinal() ? GetResourceName().ToString() : (StringTable.LookupString(2071040139) + GetResourceName().ToString() + StringTable.LookupString(2071040139)), dialog);
    return stringBuilder.ToString();
  }
}
