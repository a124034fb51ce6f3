/*
 * Holds a fixed table of 22 entries, each pairing a lookup key with a resource name, a width and a
 * height, and three of them also with a note. FindByKey picks an entry by its key, and DecodeText
 * turns the entry's resource name into display text through the shared resource manager, falling
 * back to the resource name itself.
 */
using System;
using System.Linq;

/// <summary>
/// The fields are public and writable, and Entries hands out its shared instances, so a change made
/// to an entry returned by FindByKey is seen by every later lookup.
/// </summary>
internal sealed class ControlSpec2
{
    /// <summary>
    /// Lookup key of the entry.
    /// </summary>
    public string Key;

    /// <summary>
    /// Resource name of the localized text.
    /// </summary>
    public string EncodedText;

    /// <summary>
    /// Width of the entry.
    /// </summary>
    public int Width;

    /// <summary>
    /// Height of the entry.
    /// </summary>
    public int Height;

    /// <summary>
    /// This defaults to empty rather than null, so entries that set no note can be read without a
    /// null check.
    /// </summary>
    public string Note = string.Empty;

    /// <summary>
    /// Initializes a new instance of the <see cref="ControlSpec2"/> class.
    /// </summary>
    public ControlSpec2() { }

    /// <summary>
    /// Available entries.
    /// </summary>
    public static readonly ControlSpec2[] Entries = new[] {
        new ControlSpec2() { Key = StringTable.epw(2071051814), EncodedText = StringTable.epw(2071054533), Width = 65, Height = 17 },
        new ControlSpec2() { Key = StringTable.epw(2071052886), EncodedText = StringTable.epw(2071054581), Width = 121, Height = 21 },
        new ControlSpec2() { Key = StringTable.epw(2071052890), EncodedText = StringTable.epw(2071054564), Width = 185, Height = 89 },
        new ControlSpec2() { Key = StringTable.epw(2071052191), EncodedText = StringTable.epw(2071054571), Width = 75, Height = 25 },
        new ControlSpec2() { Key = StringTable.epw(2071052173), EncodedText = StringTable.epw(2071054340), Width = 97, Height = 17 },
        new ControlSpec2() { Key = StringTable.epw(2071052221), EncodedText = StringTable.epw(2071054384), Width = 113, Height = 17 },
        new ControlSpec2() { Key = StringTable.epw(2071052915), EncodedText = StringTable.epw(2071054383), Width = 121, Height = 97 },
        new ControlSpec2() { Key = StringTable.epw(2071052898), EncodedText = StringTable.epw(2071054426), Width = 145, Height = 21 },
        new ControlSpec2() { Key = StringTable.epw(2071052200), EncodedText = StringTable.epw(2071054411), Width = 185, Height = 105 },
        new ControlSpec2() { Key = StringTable.epw(2071053202), EncodedText = StringTable.epw(2071054439), Width = 185, Height = 105 },
        new ControlSpec2() { Key = StringTable.epw(2071052248), EncodedText = StringTable.epw(2071054748), Width = 185, Height = 41 },
        new ControlSpec2() { Key = StringTable.epw(2071052878), EncodedText = StringTable.epw(2071054732), Width = 105, Height = 105 },
        new ControlSpec2() { Key = StringTable.epw(2071055766), EncodedText = StringTable.epw(2071054780), Width = 50, Height = 50 },
        new ControlSpec2() { Key = StringTable.epw(2071054764), EncodedText = StringTable.epw(2071054801), Width = 65, Height = 65 },
        new ControlSpec2() { Key = StringTable.epw(2071052259), EncodedText = StringTable.epw(2071054785), Width = 200, Height = 150 },
        new ControlSpec2() { Key = StringTable.epw(2071052275), EncodedText = StringTable.epw(2071054832), Width = 200, Height = 120 },
        new ControlSpec2() { Key = StringTable.epw(2071053165), EncodedText = StringTable.epw(2071054819), Width = 200, Height = 19, Note = StringTable.epw(2071052480) },
        new ControlSpec2() { Key = StringTable.epw(2071055535), EncodedText = StringTable.epw(2071054620), Width = 150, Height = 29, Note = StringTable.epw(2071052508) },
        new ControlSpec2() { Key = StringTable.epw(2071053244), EncodedText = StringTable.epw(2071054606), Width = 150, Height = 17 },
        new ControlSpec2() { Key = StringTable.epw(2071053256), EncodedText = StringTable.epw(2071054650), Width = 250, Height = 150 },
        new ControlSpec2() { Key = StringTable.epw(2071053304), EncodedText = StringTable.epw(2071054678), Width = 121, Height = 97 },
        new ControlSpec2() { Key = StringTable.epw(2071055615), EncodedText = StringTable.epw(2071054658), Width = 3, Height = 100, Note = StringTable.epw(2071052535) },
    };
    /// <summary>
    /// Gets localized text.
    /// </summary>
    /// <returns></returns>
    public string DecodeText()
    {
        // A null or empty resource name skips the lookup; otherwise GetString is asked for the
        // resource with that name.
        string result = string.IsNullOrEmpty(EncodedText) ? string.Empty : LocalizedStrings.GetResourceManager().GetString(EncodedText);
        // When no text is found, the resource name itself is returned, so a null EncodedText gives
        // null and an empty one gives an empty string.
        if (string.IsNullOrEmpty(result)) return EncodedText;
        return result;
    }

    /// <summary>
    /// Searches in table order, comparing ordinally and ignoring case, and returns the first entry
    /// that matches.
    /// </summary>
    public static ControlSpec2 FindByKey(string categoryName)
    {
        for (int i = 0; i < Entries.Length; i++)
        {
            if (string.Equals(Entries[i].Key, categoryName, StringComparison.OrdinalIgnoreCase)) return Entries[i];
        }

        // Returns null when no entry matches, so callers must check the result.
        return null;
    }
}
