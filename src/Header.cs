/*
 * Base for menu items read from a native template in memory and written back to a stream. ReadFrom
 * fills the caption from UTF-16 memory. WriteTo emits it as code page 1252 or UTF-16 depending on
 * the ANSI flag. Option bits 16 and 128 are held apart from the public flags: GetFlags hides them,
 * SetFlags keeps them, and only SetCheckedState sets them.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>Items which can be read from memory and written to a stream.</summary>
public abstract class Header {
   /// <summary>The item template as read from the resource.</summary>
   protected NativeStructs.MENUITEMTEMPLATE template;

   /// <summary>Caption of the item.</summary>
   protected string text;

   private bool isAnsi;

   public abstract string GetLabel(int level);

   public string GetText() {
      return text;
   }

   public void SetText(string value) {
      text = value;
   }

   internal bool IsAnsi() {
      return isAnsi;
   }

   internal void SetAnsi(bool value) {
      isAnsi = value;
   }

   internal void SetOptionBits(ushort value) {
      template.mtOption = value;
   }

   public NativeStructs.MenuFlags GetFlags() {
      // -145 is ~144, which clears bits 16 and 128. Example: option 147 gives flags 3.
      return (NativeStructs.MenuFlags)(template.mtOption & -145);
   }

   public void SetFlags(NativeStructs.MenuFlags flags) {
      // Takes all of the caller's bits except 16 and 128, then puts back the stored 16 and 128.
      // Example: flags 0x91 over stored 0x10 gives 0x11.
      template.mtOption = (ushort)(((int)flags & -145 & 65535) | (template.mtOption & 144));
   }

   internal void SetCheckedState(bool first, bool second) {
      // Starts from the current option with both reserved bits cleared, then sets each requested
      // one.
      ushort fFlags = (ushort)(template.mtOption & -145);
      if (first) {
         fFlags |= 16;
      }

      if (second) {
         fFlags |= 128;
      }

      template.mtOption = fFlags;
   }

   internal virtual IntPtr ReadFrom(IntPtr pointer) {
      BinaryHelpers.CheckBounds(pointer, 2);
      // A zero first character means an empty caption, which occupies just the 2-byte terminator.
      if ((ushort)Marshal.ReadInt16(pointer) == 0) {
         pointer = new IntPtr(pointer.ToInt64() + 2);
      } else {
         text = BinaryHelpers.ReadNullTerminatedString(pointer);
         // Advances past the characters plus the terminator, 2 bytes each. Example: "Open" moves
         // 10 bytes.
         pointer = new IntPtr(pointer.ToInt64() + (text.Length + 1) * 2);
      }

      return pointer;
   }

   internal virtual void WriteTo(BinaryWriter writer) {
      // ANSI form ends with one zero byte and no padding. The Unicode form ends with a 2-byte zero
      // and is padded to an even length.
      if (IsAnsi()) {
         if (string.IsNullOrEmpty(text)) {
            writer.Write((byte)0);
         } else {
            writer.Write(Encoding.GetEncoding(1252).GetBytes(text));
            writer.Write((byte)0);
         }
      } else if (text == null) {
         writer.Write((ushort)0);
      } else {
         writer.Write(Encoding.Unicode.GetBytes(text));
         writer.Write((ushort)0);
         BinaryHelpers.PadStreamToEven(writer);
      }
   }

   public override string ToString() {
      return GetLabel(0);
   }
}
