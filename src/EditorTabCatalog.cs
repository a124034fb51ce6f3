using System.Collections.Generic;
using Resource_Cracker.Services;

/// <summary>
/// The resource types whose opening tab can be chosen in the options, each with the tabs the
/// viewer offers for it. Type keys are the type identifiers' display names, so a setting stored
/// for a key applies to every entry of that type.
/// </summary>
internal static class EditorTabCatalog
{
    internal sealed class EditorTabInfo
    {
        private readonly string displayName;
        private readonly string typeKey;
        private readonly EditorTabPreference[] modes;

        public EditorTabInfo(string displayName, string typeKey, EditorTabPreference[] modes)
        {
            this.displayName = displayName;
            this.typeKey = typeKey;
            this.modes = modes;
        }

        public string GetDisplayName()
        {
            return displayName;
        }

        public string GetTypeKey()
        {
            return typeKey;
        }

        /// <summary>
        /// The tabs a user may pick for this type, Automatic not included.
        /// </summary>
        public EditorTabPreference[] GetModes()
        {
            return modes;
        }
    }

    public static IEnumerable<EditorTabInfo> GetAll()
    {
        foreach (KeyValuePair<Win32Resources.ResourceTypes, string> type in ResourceNames.GetTypeNames())
        {
            yield return new EditorTabInfo(type.Value, new ResourceId(type.Key).GetDisplayName(), GetModes(type.Key));
        }
    }

    public static string EntryFilterKey(ResourceEntry5 entry)
    {
        return entry.GetTypeId().GetDisplayName();
    }

    /// <summary>
    /// Follows the viewer's tab layout: the preview and hex pages are always there, the editor
    /// page for types with an editor, the script page for types with a script form; text and
    /// manifest types show their text on the preview page.
    /// </summary>
    private static EditorTabPreference[] GetModes(Win32Resources.ResourceTypes type)
    {
        List<EditorTabPreference> modes = new List<EditorTabPreference>();
        modes.Add(EditorTabPreference.Preview);
        if (type == Win32Resources.ResourceTypes.RT_HTML || type == Win32Resources.ResourceTypes.RT_MANIFEST)
        {
            modes.Add(EditorTabPreference.Text);
        }
        switch (type)
        {
            case Win32Resources.ResourceTypes.RT_DIALOG:
            case Win32Resources.ResourceTypes.RT_MENU:
            case Win32Resources.ResourceTypes.RT_STRING:
            case Win32Resources.ResourceTypes.RT_ACCELERATOR:
            case Win32Resources.ResourceTypes.RT_VERSION:
            case Win32Resources.ResourceTypes.RT_MESSAGETABLE:
                modes.Add(EditorTabPreference.Script);
                break;
        }
        switch (type)
        {
            case Win32Resources.ResourceTypes.RT_BITMAP:
            case Win32Resources.ResourceTypes.RT_ICON:
            case Win32Resources.ResourceTypes.RT_MENU:
            case Win32Resources.ResourceTypes.RT_DIALOG:
            case Win32Resources.ResourceTypes.RT_STRING:
            case Win32Resources.ResourceTypes.RT_ACCELERATOR:
            case Win32Resources.ResourceTypes.RT_MESSAGETABLE:
            case Win32Resources.ResourceTypes.RT_GROUP_CURSOR:
            case Win32Resources.ResourceTypes.RT_GROUP_ICON:
            case Win32Resources.ResourceTypes.RT_VERSION:
            case Win32Resources.ResourceTypes.RT_HTML:
            case Win32Resources.ResourceTypes.RT_MANIFEST:
            case Win32Resources.ResourceTypes.RT_CURSOR:
                modes.Add(EditorTabPreference.Editor);
                break;
        }
        modes.Add(EditorTabPreference.Hex);
        return modes.ToArray();
    }
}
