using System;

/// <summary>
/// Text view of a resource. Message tables are shown through their parsed text;
/// other resources are described from their loaded payload.
/// </summary>
internal sealed class MessageTableEditor : TextEditorPanel {
   /// <summary>
   /// Refreshed once at construction so the editor matches its initial state.
   /// </summary>
   public MessageTableEditor() : base(StringTable.LookupString(2071028595), false) {
      this.RefreshEditor();
   }

   public override void OnWordWrapChanged(bool enabled) {
      base.OnWordWrapChanged(enabled);
      this.RefreshEditor();
   }

   protected override void OnBytesLoaded(byte[] data) {
      // Rebuilds baseText from the original payload before the loaded text replaces the editor
      // contents.
      this.OnLoadBytes();
      this.LoadText(BuildText(false, data));
      this.RefreshEditor();
   }

   // Text of the original payload, used as the comparison base. Null when it can't
   // be built.
   protected override void OnLoadBytes() {
      baseText = null;
      // With no entry or no original payload, there is no comparison base.
      if (GetCurrentEntry() == null || GetCurrentEntry().GetCachedBytes() == null) {
         return;
      }

      try {
         baseText = BuildText(true, GetCurrentEntry().GetCachedBytes());
      } catch (Exception) {
         baseText = null;
      }
   }

   protected override byte[] ReadOriginalBytes() {
      return GetCurrentEntry() != null ? GetCurrentEntry().GetData() : null;
   }

   // Build the raw payload written back from the editor's text.
   protected override byte[] EncodeContent(string text) {
      // Message tables are encoded straight from their text. Other types go through
      // ResourceTextWriter with the current id.
      if (GetCurrentEntry().GetResourceType() == Win32Resources.ResourceTypes.RT_MESSAGETABLE) {
         return StringTableCodec.Build(text);
      }

      bool legacy = GetCurrentEntry().GetProject().GetSource() == LoadFlags.Legacy;
      string directory = null;
      // directory stays null when the path from GetFilePath() is empty.
      if (GetCurrentEntry().GetProject() != null && !string.IsNullOrEmpty(GetCurrentEntry().GetProject().GetFilePath())) {
         directory = System.IO.Path.GetDirectoryName(GetCurrentEntry().GetProject().GetFilePath());
      }

      return ResourceTextWriter.BuildResourceData(GetCurrentEntry().GetResourceType(), text, legacy, GetCurrentEntry().GetResourceName(), directory);
   }

   // Text shown for a payload. `data` is the payload that was actually loaded, used
   // to pick the cached text; `original` selects the original id and language.
   private string BuildText(bool original, byte[] data) {
      // A reference comparison: the cached text is used only when data is the same array that
      // GetData() returns.
      if (GetCurrentEntry() != null && data == GetCurrentEntry().GetData() && ResourceInfoCache.HasCachedInfo(GetCurrentEntry())) {
         string first, second;
         return ResourceInfoCache.GetInfo(GetCurrentEntry(), out first, out second);
      }

      if (GetCurrentEntry().GetResourceType() == Win32Resources.ResourceTypes.RT_MESSAGETABLE) {
         return ResourceInfoCache.ParseMessageTable(data);
      }

      ResourceId id = original ? GetCurrentEntry().GetName() : GetCurrentEntry().GetResourceName();
      ushort language = original ? GetCurrentEntry().GetOriginalLanguageId() : GetCurrentEntry().GetLanguage();
      return ResourceTextWriter.DescribeResource(ResourceFactory.CreateResourceFromData(GetCurrentEntry().GetTypeId(), id, language, data, GetCurrentEntry().GetProject().GetEntryAdder()));
   }
}
