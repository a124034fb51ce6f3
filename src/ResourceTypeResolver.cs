using System;
using System.Text;

/// <summary>
/// Detects and decodes a text resource payload in whichever encoding it was
/// authored: UTF-8 (with/without BOM), UTF-16 (with/without BOM), or the legacy
/// ANSI code page.
/// </summary>
public static class ResourceTypeResolver {
   /// <summary>
   /// Strict decoder: invalid UTF-8 throws DecoderFallbackException, which TryDecodeAt turns into a
   /// rejection.
   /// </summary>
   private static readonly UTF8Encoding StrictUtf8 = new UTF8Encoding(false, true);

   /// <summary>Sniffs the encoding of a raw text payload. The UTF-8 and UTF-16
   /// preambles are checked first, then a UTF-16 pattern of zero bytes; with none
   /// present the strict UTF-8 decode provides the answer.</summary>
   public static bool TryDecode(byte[] data, out string text, out Encoding encoding) {
      text = null;
      encoding = null;
      if (data == null || data.Length == 0) {
         return false;
      }

      if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF) {
         encoding = new UTF8Encoding(true); // keep the BOM so a save round-trips it
         return TryDecodeAt(data, 3, StrictUtf8, out text);
      }

      if (data.Length >= 2 && data[0] == 0xFF && data[1] == 0xFE) {
         // Saves back as little-endian UTF-16 with its BOM.
         encoding = new UnicodeEncoding(false, true);
         return TryDecodeAt(data, 2, Encoding.Unicode, out text);
      }

      // With no BOM, count the zero bytes at odd indexes, which are the high bytes of
      // little-endian UTF-16 characters.
      if (data.Length >= 4 && data.Length % 2 == 0) {
         int zeroCount = 0;
         for (int index = 1; index < data.Length; index += 2) {
            if (data[index] == 0) {
               zeroCount++;
            }
         }

         // At least three quarters of the characters need a zero high byte. For example, 8 bytes
         // are 4 characters, so 3 zeros are required (12 >= 12).
         if (zeroCount * 4 >= data.Length / 2 * 3) {
            encoding = new UnicodeEncoding(false, false);
            return TryDecodeAt(data, 0, Encoding.Unicode, out text);
         }
      }

      // Otherwise BOM-less UTF-8. Text with high bytes that is not valid UTF-8 fails here and is
      // left to Decode's ANSI fallback.
      encoding = new UTF8Encoding(false);
      return TryDecodeAt(data, 0, StrictUtf8, out text);
   }

   /// <summary>Decodes a raw text payload and classifies it by the extension of
   /// <paramref name="name"/> and by how the text opens.</summary>
   public static ResolveResult Resolve(string name, byte[] data, out string text) {
      text = null;
      Encoding encoding;
      if (!TryDecode(data, out text, out encoding)) {
         return ResolveResult.Invalid;
      }

      // new char[1] holds a single '\0', so trailing NUL padding is stripped. The empty array
      // given to TrimStart trims whitespace.
      text = text.TrimEnd(new char[1]);
      string trimmed = text.TrimStart(Array.Empty<char>());
      string extension = GetExtension(name);
      if (extension == StringTable.LookupString(2071006337) || extension == StringTable.LookupString(2071031012) || extension == StringTable.LookupString(2071031023) || trimmed.StartsWith(StringTable.LookupString(2071064089), StringComparison.OrdinalIgnoreCase) || trimmed.StartsWith(StringTable.LookupString(2071030813), StringComparison.OrdinalIgnoreCase)) {
         return ResolveResult.Markup;
      }

      if (extension == StringTable.LookupString(2071003990) || extension == StringTable.LookupString(2071029072) || trimmed.StartsWith(StringTable.LookupString(2071030797), StringComparison.OrdinalIgnoreCase) || trimmed.StartsWith(StringTable.LookupString(2071030842), StringComparison.OrdinalIgnoreCase)) {
         return ResolveResult.Script;
      }

      return ResolveResult.PlainText;
   }

   private static string GetExtension(string name) {
      if (string.IsNullOrEmpty(name)) {
         return string.Empty;
      }

      int dot = name.LastIndexOf('.');
      if (dot < 0 || dot >= name.Length - 1) {
         return string.Empty;
      }

      // The result keeps the dot and is lower-case. A name ending in a dot gives an empty
      // extension.
      return name.Substring(dot).ToLowerInvariant();
   }

   /// <summary>Encodes <paramref name="text"/> for saving, opening it with the
   /// preamble of the given encoding (none for ANSI).</summary>
   public static byte[] Encode(string text, Encoding encoding) {
      // BOM-less UTF8Encoding and UnicodeEncoding without a BOM also have an empty preamble, so
      // payloads loaded without a BOM are saved without one.
      byte[] preamble = encoding.GetPreamble();
      byte[] body = encoding.GetBytes(text);
      byte[] result = new byte[preamble.Length + body.Length];
      preamble.CopyTo(result, 0);
      body.CopyTo(result, preamble.Length);
      return result;
   }

   /// <summary>Decodes a raw text payload, falling back to the legacy ANSI code page
   /// when no other encoding fits.</summary>
   public static string Decode(byte[] data, out Encoding encoding) {
      string text;
      if (TryDecode(data, out text, out encoding)) {
         return text;
      }

      // Reached when TryDecode rejects the data: empty, invalid in every encoding tried, or too
      // many control characters.
      encoding = Encoding.GetEncoding(1252);
      return Encoding.GetEncoding(1252).GetString(data).TrimEnd(new char[1]);
   }

   private static bool TryDecodeAt(byte[] data, int offset, Encoding encoding, out string text) {
      text = null;
      try {
         text = encoding.GetString(data, offset, data.Length - offset);
      } catch (DecoderFallbackException) {
         return false;
      }

      // Trailing NULs don't count, so an all-NUL payload is rejected.
      string trimmed = text.TrimEnd(new char[1]);
      if (trimmed.Length == 0) {
         return false;
      }

      int controlCount = 0;
      string content = trimmed;
      for (int index = 0; index < content.Length; index++) {
         char ch = content[index];
         // CR, LF, tab and form feed are allowed. Every other character below space counts as a
         // control character.
         if (ch < ' ' && ch != '\r' && ch != '\n' && ch != '\t' && ch != '\f') {
            controlCount++;
         }
      }

      // At most one control character per 100 characters. For example, 250 characters allow 2.
      return controlCount * 100 <= trimmed.Length;
   }

}
