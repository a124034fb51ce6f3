/*
 * Holds the editor properties and control map store as static state. LoadDirectory replaces both
 * from a folder: it loads properties, then mappings, then sets the base font from the new
 * properties.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TextEditorPlus.Common;

public sealed class EditorSettings {
   private static TextEditorProperties properties = new TextEditorProperties();

   private static ControlMapEditor store = new ControlMapEditor();

   public static TextEditorProperties GetProperties() {
      return properties;
   }

   /// <summary>
   /// Three aliases that all return the same object as GetProperties.
   /// </summary>
   public static TextEditorProperties GetCurrent() => GetProperties();
   public static TextEditorProperties GetInstance() => GetProperties();
   public static TextEditorProperties Current() => GetProperties();

   public static void SetProperties(TextEditorProperties value) {
      properties = value;
   }

   public static List<string> LoadDirectory(string directory) {
      List<string> list = new List<string>();
      DirectoryInfo directoryInfo = new DirectoryInfo(directory);
      // Makes sure the folder exists before anything is read from it; an existing folder is left
      // alone.
      directoryInfo.Create();
      // Must run before the font line below, which reads the newly loaded properties.
      SetProperties(TextEditorProperties.Load(directory));
      // The messages LoadMappings returns become this method's result; it reads every matching
      // file in a subfolder.
      list.AddRange(GetStore().LoadMappings(StringTable.LookupString(2070970669), Path.Combine(directory, StringTable.LookupString(2070970702), StringTable.LookupString(2070970749)), Directory.GetFiles(Path.Combine(directory, StringTable.LookupString(2070970729)), StringTable.LookupString(2070971039)).ToList()));
      FontCache.SetBaseFont(GetProperties().Font);
      return list;
   }

   public static ControlMapEditor GetStore() {
      return store;
   }

   public static void SetStore(ControlMapEditor value) {
      store = value;
   }
}
