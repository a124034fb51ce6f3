/*
 * Writes resource entries of an open project to disk and to the clipboard, and holds a few small
 * helper types. ResourceExporter turns a whole list into one UTF-8 script. Entries that have a
 * text form are written inline as text. Other entries are written as separate files beside the
 * script, each with a line in the script that refers to it. Icon and cursor images listed by a
 * group are skipped, because their group is written as one assembled file. ExportDialogs wraps
 * single and batch saves in save-file, folder-picker and progress dialogs, and reports errors in
 * message boxes. The remaining types are a flag-mask test, plain value holders, an editor action
 * and lock-guarded per-color caches of GDI+ brushes and pens.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Linq;
using Resource_Cracker.Services;
using Newtonsoft.Json;
using Cyotek.Windows.Forms;
using System.Runtime.InteropServices;

/// <summary>
/// Holds no state. ExportResources is its only public method, and the private helpers work out
/// group-member keys, export bytes, file names and script tokens for each entry.
/// </summary>
public static class ResourceExporter
    {
        /// <summary>
        /// Walks the list once, in order, and writes one script to scriptPath. Binary entries are
        /// written to disk as the loop reaches them, so an exception while writing one of them
        /// leaves the method before the script is written. Files already written stay on disk.
        /// </summary>
        public static void ExportResources(IList<ResourceEntry5> resources, string scriptPath)
        {
            // GetDirectoryName gives null for a root path and an empty string for a bare file
            // name. In both cases no folder is created, and the files go to the current directory
            // through the folder ?? string.Empty below.
            string folder = Path.GetDirectoryName(scriptPath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            string fileName;
            // Built before the loop because a group can come after its members in the list, and
            // membership must be known when each member is reached.
            HashSet<string> groupMembers = CollectGroupMemberKeys(resources);
            var script = new StringBuilder();

            foreach (var entry in resources)
            {
                // Skips null entries, entries for which IsMarked or IsLocked2 is true, and icon or
                // cursor images named by some group. A non-member gets an empty key, which can
                // never match, because every collected key contains the type and id digits.
                if (entry == null || entry.IsMarked() || 
                    entry.IsLocked2() || groupMembers.Contains(GetMemberKey(entry)))
                {
                    continue;
                }

                // A non-zero language writes a formatted line before the entry, using the low and
                // high bit parts from BinaryHelpers. Language zero writes no such line.
                if (entry.GetLanguage() != 0)
                {
                    script.AppendFormat(CultureInfo.InvariantCulture, 
                        StringTable.epw(2071029756), 
                        BinaryHelpers.GetLowBits(entry.GetLanguage()),
                        BinaryHelpers.GetHighBits(entry.GetLanguage()));
                }

                // An entry is written inline as text, followed by a blank line and with no file,
                // when ResourceTextWriter supports its type and TryGetResource returns an object.
                // Message tables are kept out of this branch and go to the binary path below.
                if (ResourceTextWriter.IsResourceTypeSupported(entry.GetResourceType()) &&
                    entry.GetResourceType() != 
                    Win32Resources.ResourceTypes.RT_MESSAGETABLE && 
                    entry.TryGetResource() != null
                    )
                {
                    script.AppendLine(ResourceTextWriter.DescribeResource(entry.TryGetResource()));
                    script.AppendLine();
                    continue;
                }

                // Every other entry becomes a file named from its type, name and language, holding
                // the bytes from GetExportBytes. Its script line is the formatted name, the type
                // keyword, and the file name between two table strings.
                fileName = BuildFileName(entry);
                File.WriteAllBytes(Path.Combine(
                    folder ?? string.Empty, fileName), GetExportBytes(entry));
                script.Append(FormatId(entry.GetResourceName())).Append(' ')
                    .Append(GetTypeKeyword(entry)).Append(StringTable.epw(2071029526))
                    .Append(fileName).AppendLine(StringTable.epw(2071040139));
                script.AppendLine();
            }

            // new UTF8Encoding(true) makes the script start with a UTF-8 byte-order mark.
            File.WriteAllText(scriptPath, script.ToString(), new UTF8Encoding(true));
        }

        /// <summary>
        /// Returns a key for each icon or cursor image that is referenced by a group-icon or
        /// group-cursor entry in the list. The keys are built exactly as in GetMemberKey, so the
        /// two can be compared. For example, a group cursor that lists member ids 3 and 4 adds one
        /// key for RT_CURSOR with 3 and one for RT_CURSOR with 4.
        /// </summary>
        private static HashSet<string> CollectGroupMemberKeys(
            IList<ResourceEntry5> resources)
        {
            var keys = new HashSet<string>(
                StringComparer.OrdinalIgnoreCase);

            foreach (var entry in resources)
            {
                // Only group types pass. isCursor then selects whether the members are cursor or
                // icon images.
                if (entry == null || !IsGroupType(entry.GetTypeId(), out bool isCursor))
                {
                    continue;
                }

                var memberType = isCursor
                    ? Win32Resources.ResourceTypes.RT_CURSOR
                    : Win32Resources.ResourceTypes.RT_ICON;
                List<ushort> memberIds;
                // A group whose data fails to parse is skipped instead of stopping the export.
                // None of its members are added as keys, so they are exported later as standalone
                // files.
                try
                {
                    memberIds = IconCodec.ReadGroupIconIds(entry.GetData());
                }
                catch (Exception)
                {
                    continue;
                }

                foreach (var memberId in memberIds)
                {
                    // The key is the member type's numeric value, a table separator and the member
                    // id, all in invariant culture. GetMemberKey has to build the same string for
                    // a match.
                    keys.Add(((int)memberType).ToString(
                        CultureInfo.InvariantCulture) +
                        StringTable.epw(2071024560) +
                        memberId.ToString(CultureInfo.InvariantCulture));
                }
            }

            return keys;
        }

        /// <summary>
        /// Builds the lookup key for an entry that is itself an icon or cursor image with an
        /// ordinal name. It returns an empty string for string-named images and for type ids that
        /// don't map to a known resource type.
        /// </summary>
        private static string GetMemberKey(ResourceEntry5 entry)
        {
            if (!entry.GetTypeId().TryGetResourceType(out var type) || 
                !entry.GetResourceName().IsOrdinal())
            {
                return string.Empty;
            }
            // Only single images can be group members. Groups and all other types get an empty
            // key, so they are never skipped as members.
            if (type != Win32Resources.ResourceTypes.RT_ICON &&
                type != Win32Resources.ResourceTypes.RT_CURSOR)
            {
                return string.Empty;
            }

            return ((int)type).ToString(
                CultureInfo.InvariantCulture) +
                StringTable.epw(2071024560) +
                entry.GetResourceName().GetOrdinal().ToString(
                    CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reports whether typeId names a group icon or a group cursor, and sets isCursor only in
        /// the cursor case. A null id, or one that maps to no known type, returns false with
        /// isCursor false.
        /// </summary>
        private static bool IsGroupType(ResourceId typeId, out bool isCursor)
        {
            isCursor = false;
            if (typeId == null || !typeId.TryGetResourceType(out var type))
            {
                return false;
            }

            isCursor = type == Win32Resources.ResourceTypes.RT_GROUP_CURSOR;
            return type == Win32Resources.ResourceTypes.RT_GROUP_ICON ||
                isCursor;
        }

        /// <summary>
        /// Chooses the bytes written for a binary entry. Unknown types and most known types get
        /// their raw data. RT_BITMAP data that IsBitmapFile rejects goes through
        /// AddBitmapFileHeader. Group icons and group cursors are rebuilt into one file.
        /// </summary>
        private static byte[] GetExportBytes(ResourceEntry5 entry)
        {
            if (!entry.GetTypeId().TryGetResourceType(out var type))
            {
                return entry.GetData();
            }

            // Bitmap resources are normally stored without the file header of a standalone bitmap
            // file. An ArgumentException from AddBitmapFileHeader falls back to the raw data,
            // while other exception types propagate out of ExportResources.
            if (type == Win32Resources.ResourceTypes.RT_BITMAP &&
                !IconCodec.IsBitmapFile(entry.GetData()))
            {
                try
                {
                    return IconCodec.AddBitmapFileHeader(entry.GetData());
                }
                catch (ArgumentException)
                {
                    return entry.GetData();
                }
            }

            var isCursor = type == Win32Resources.ResourceTypes.RT_GROUP_CURSOR;
            // Groups in the resource table hold only a directory of member ids, so their file is
            // assembled from the member entries.
            if (type == Win32Resources.ResourceTypes.RT_GROUP_ICON || isCursor)
            {
                return BuildGroupFile(entry, isCursor);
            }

            return entry.GetData();
        }

        /// <summary>
        /// Builds an icon or cursor file from a group entry. It reads the member ids, looks up each
        /// member in the entry's project, writes the 6-byte header and one 16-byte directory entry
        /// per image, then appends the image data in the same order. Members that cannot be found
        /// are dropped, so the header count covers only found images. Unlike
        /// CollectGroupMemberKeys, a parse failure of the group data is not caught here.
        /// </summary>
        private static byte[] BuildGroupFile(ResourceEntry5 entry, bool isCursor)
        {
            var memberType = new ResourceId(isCursor
                ? Win32Resources.ResourceTypes.RT_CURSOR
                : Win32Resources.ResourceTypes.RT_ICON);
            var images = new List<IconImage2>();
            foreach (ushort memberId in IconCodec.ReadGroupIconIds(entry.GetData()))
            {
                // Searches with the group's own language first, and retries with null as the
                // language only when that search returns null.
                var member = entry.GetProject().FindEntry(memberType, new ResourceId((uint)memberId), entry.GetLanguage()) ??
                             entry.GetProject().FindEntry(memberType, new ResourceId((uint)memberId), null);
                if (member == null)
                {
                    continue;
                }

                // Icon members are used as raw image data. Cursor members go through
                // ParseCursorEntry, which supplies the Data, Planes and Flags used in the
                // directory entry below.
                images.Add(!isCursor
                    ? new IconImage2 { Data = member.GetData() }
                    : IconCodec.ParseCursorEntry(member.GetData()));
            }

            using var stream = new MemoryStream();
            using var writer = new BinaryWriter(stream);
            // Directory header: a reserved zero word, the image type (1 for icon, 2 for cursor)
            // and the image count, six bytes in all.
            writer.Write((ushort)0);
            writer.Write((ushort)(isCursor ? 2 : 1));
            writer.Write((ushort)images.Count);
            // Image data starts right after the header and all directory entries. With three
            // images, the first image starts at 6 + 16 * 3 = 54, and each later offset adds the
            // length of the image before it.
            var offset = 6 + (16 * images.Count);

            foreach (var image in images)
            {
                var size = IconCodec.GetImageSize(image.Data);
                var bitsPerPixel = IconCodec.GetBitsPerPixel(image.Data);
                // Width and height each fit in one byte, so any size of 256 or more is written as
                // 0, which the icon format reads as 256. A 48-pixel image writes 48, and a
                // 256-pixel image writes 0.
                writer.Write((byte)(size.Width >= 256 ? 0 : size.Width));
                writer.Write((byte)(size.Height >= 256 ? 0 : size.Height));
                // The color count and the reserved byte are both written as zero.
                writer.Write((byte)0);
                writer.Write((byte)0);
                // Cursor entries put the parsed Planes and Flags in the two word slots. Icon
                // entries put one plane and the bit depth from GetBitsPerPixel there.
                if (isCursor)
                {
                    writer.Write(image.Planes);
                    writer.Write(image.Flags);
                }
                else
                {
                    writer.Write((ushort)1);
                    writer.Write((ushort)bitsPerPixel);
                }

                // Each entry ends with the data length and the absolute offset. The running offset
                // grows by the same length, so the data written in the second pass lands where
                // each entry points.
                writer.Write(image.Data.Length);
                writer.Write(offset);
                offset += image.Data.Length;
            }

            // The data has to follow in the same order as the directory entries, or the offsets
            // would point at the wrong images.
            foreach (var image in images)
            {
                writer.Write(image.Data);
            }

            // Flush moves any data the writer still holds into the stream before ToArray copies
            // the bytes out.
            writer.Flush();
            return stream.ToArray();
        }

        /// <summary>
        /// Joins the type part, the name part and the language with a table separator, then adds
        /// the extension from GetFileExtension. Each part is either invariant digits or the string
        /// name. For example, type 2, name 101 and language 1033 give 2, 101 and 1033 joined by the
        /// separator, followed by the extension mapped for RT_BITMAP.
        /// </summary>
        private static string BuildFileName(ResourceEntry5 entry)
        {
            var typePart = !entry.GetTypeId().IsOrdinal()
                ? entry.GetTypeId().GetStringName()
                : entry.GetTypeId().GetOrdinal().ToString(
                    CultureInfo.InvariantCulture);
            var namePart = !entry.GetResourceName().IsOrdinal()
                ? entry.GetResourceName().GetStringName()
                : entry.GetResourceName().GetOrdinal().ToString(
                    CultureInfo.InvariantCulture);

            // Characters that are invalid in a file name are replaced with underscores in the type
            // and name parts, so a string name cannot add directory levels. The language part and
            // the extension are left as they are.
            foreach (var invalid in Path.GetInvalidFileNameChars())
            {
                namePart = namePart.Replace(invalid, '_');
                typePart = typePart.Replace(invalid, '_');
            }

            return typePart + StringTable.epw(2071064489) + namePart + StringTable.epw(2071064489) +
                   entry.GetLanguage().ToString(
                       CultureInfo.InvariantCulture) +
                   GetFileExtension(entry);
        }

        /// <summary>
        /// Gives bitmap, group icon, group cursor, manifest and HTML types their own table
        /// extension. Unknown and all other types share the default extension that is returned in
        /// two places.
        /// </summary>
        private static string GetFileExtension(ResourceEntry5 entry)
        {
            if (!entry.GetTypeId().TryGetResourceType(out var type))
            {
                return StringTable.epw(2071064302);
            }

            switch (type)
            {
                case Win32Resources.ResourceTypes.RT_BITMAP:
                    return StringTable.epw(2071061250);
                case Win32Resources.ResourceTypes.RT_GROUP_ICON:
                    return StringTable.epw(2071061349);
                case Win32Resources.ResourceTypes.RT_GROUP_CURSOR:
                    return StringTable.epw(2071061352);
                case Win32Resources.ResourceTypes.RT_MANIFEST:
                    return StringTable.epw(2071003994);
                case Win32Resources.ResourceTypes.RT_HTML:
                    return StringTable.epw(2071003990);
                default:
                    return StringTable.epw(2071064302);
            }
        }

        /// <summary>
        /// Returns the script keyword for the entry's type. Each of the twelve listed standard
        /// types gets a table keyword. A type id that maps to no known type is formatted with
        /// FormatId. Other known types fall through to the default below.
        /// </summary>
        private static string GetTypeKeyword(ResourceEntry5 entry)
        {
            if (!entry.GetTypeId().TryGetResourceType(out var type))
            {
                return FormatId(entry.GetTypeId());
            }
            switch (type)
            {
                case Win32Resources.ResourceTypes.RT_BITMAP:
                    return StringTable.epw(2071047527);
                case Win32Resources.ResourceTypes.RT_GROUP_ICON:
                    return StringTable.epw(2071044605);
                case Win32Resources.ResourceTypes.RT_GROUP_CURSOR:
                    return StringTable.epw(2071047828);
                case Win32Resources.ResourceTypes.RT_RCDATA:
                    return StringTable.epw(2071047833);
                case Win32Resources.ResourceTypes.RT_HTML:
                    return StringTable.epw(2071047822);
                case Win32Resources.ResourceTypes.RT_MANIFEST:
                    return StringTable.epw(2071047857);
                case Win32Resources.ResourceTypes.RT_FONT:
                    return StringTable.epw(2071045975);
                case Win32Resources.ResourceTypes.RT_FONTDIR:
                    return StringTable.epw(2071047840);
                case Win32Resources.ResourceTypes.RT_ANICURSOR:
                    return StringTable.epw(2071047894);
                case Win32Resources.ResourceTypes.RT_ANIICON:
                    return StringTable.epw(2071047878);
                case Win32Resources.ResourceTypes.RT_DLGINCLUDE:
                    return StringTable.epw(2071047924);
                case Win32Resources.ResourceTypes.RT_MESSAGETABLE:
                    return StringTable.epw(2071047909);
                default:
                {
                    // Both branches give the same text FormatId would give for this id: digits for
                    // an ordinal, the wrapped string otherwise.
                    return !entry.GetTypeId().IsOrdinal()
                        ? FormatId(entry.GetTypeId())
                        : entry.GetTypeId().GetOrdinal().ToString(
                            CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Writes an ordinal id as invariant digits. A string id is placed between two copies of
        /// the table string that also closes file names in ExportResources, and any copy of that
        /// string inside the name is first replaced with another table string, so the wrapper never
        /// appears inside.
        /// </summary>
        private static string FormatId(ResourceId id)
        {
            if (id.IsOrdinal())
            {
                return id.GetOrdinal().ToString(
                    CultureInfo.InvariantCulture);
            }

            return StringTable.epw(2071040139) +
                   id.GetStringName().Replace(StringTable.epw(2071040139),
                                   StringTable.epw(2071049779)) +
                   StringTable.epw(2071040139);
        }
    }

    /// <summary>
    /// Static UI entry points for saving one entry, many entries or a whole document. Each method
    /// shows its own dialog and does the work on the calling thread. Most methods catch exceptions
    /// around the write step and show them with ShowError or a summary box.
    /// </summary>
    public static class ExportDialogs
    {
        /// <summary>
        /// Saves the entry's raw data, using the file name and extension from ResourceNames and the
        /// default title.
        /// </summary>
        public static void SaveResource(IWin32Window owner, ResourceEntry5 entry)
        {
            SaveBytesAs(owner, entry.GetData(), ResourceNames.GetFileName(entry), ResourceNames.GetDataKind(entry), null);
        }

        /// <summary>
        /// Asks for a target file, with a filter built from extension, and writes data unchanged.
        /// Cancelling does nothing. A write failure shows an error box captioned with the default
        /// title.
        /// </summary>
        public static void SaveBytesAs(
            IWin32Window owner, byte[] data,
            string fileName, string extension,
            string title)
        {
            using (var dialog = new SaveFileDialog())
            {
                // A null or empty title falls back to the localized default.
                dialog.Title = string.IsNullOrEmpty(title)
                    ? LocalizedStrings.asi()
                    : title;
                dialog.FileName = fileName + extension;
                // The filter is the localized pattern with extension as its single format
                // argument.
                dialog.Filter = string.Format(
                    LocalizedStrings.asp(), extension);
                dialog.OverwritePrompt = true;
                if (dialog.ShowDialog(owner)
                    != DialogResult.OK)
                {
                    return;
                }

                try
                {
                    File.WriteAllBytes(dialog.FileName, data);
                }
                catch (Exception ex)
                {
                    ShowError(owner, LocalizedStrings.asi(), ex);
                }
            }
        }

        /// <summary>
        /// Offers every export action of the entry as a filter. The preselected action is the one
        /// whose tooltip matches format's tooltip, or else the action for the format last stored in
        /// AppSettings. The suggested file name is the entry's file name plus the preselected
        /// tooltip.
        /// </summary>
        public static void SaveResourceWithFormat(IWin32Window owner, ResourceEntry5 entry, CommandDescriptor format)
        {
            var actions = ResourceImageHelper.GetExportActions(entry);
            // Actions are compared by tooltip text, so a format taken from another entry still
            // matches when its tooltip is the same.
            var selected = format == null
                ? null
                : actions.FirstOrDefault(action => action.GetTooltip() == format.GetTooltip());
            if (selected == null)
            {
                selected = ResourceImageHelper.FindExportAction(entry,
                    AppSettings.Current.ImageExportFormat);
            }

            using (var dialog = new SaveFileDialog())
            {
                dialog.Title = string.Format(LocalizedStrings.bap(), entry);
                // The actions' filter strings are joined with a table separator. FilterIndex
                // counts from one, which is why one is added to the list index.
                dialog.Filter = string.Join(StringTable.epw(2071043032),
                    actions.Select(action => action.FormatSummary()));
                dialog.FilterIndex = actions.IndexOf(selected) + 1;
                dialog.FileName = ResourceNames.GetFileName(entry) + selected.GetTooltip();
                dialog.AddExtension = true;
                dialog.OverwritePrompt = true;
                if (dialog.ShowDialog(owner) != DialogResult.OK)
                {
                    return;
                }

                // Clamps the one-based FilterIndex back into the action list. With three actions,
                // an index of 5 picks actions[2] and an index of 0 picks actions[0].
                var chosen = actions[Math.Max(
                    0,
                    Math.Min(actions.Count - 1,
                             dialog.FilterIndex - 1))];
                try
                {
                    // The wait cursor is set before the handler runs and is restored in finally,
                    // even when the handler throws.
                    Cursor.Current = Cursors.WaitCursor;
                    chosen.GetHandler()(entry, dialog.FileName);
                    // The remembered format changes only for renderable entries, and not when the
                    // chosen tooltip equals that table string. Exports of other data leave the
                    // image default alone.
                    if (ResourceImageHelper.CanRender(entry) &&
                        !chosen.GetTooltip().Equals(StringTable.epw(2071064302),
                            StringComparison.OrdinalIgnoreCase))
                    {
                        AppSettings.Current.ImageExportFormat = 
                            chosen.GetTooltip();
                    }
                }
                catch (Exception ex)
                {
                    ShowError(owner, LocalizedStrings.asj(), ex);
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Uses the same checks as the text paths. A message table qualifies as soon as its type is
        /// supported, because SaveAsText parses it from raw bytes. Any other type also needs
        /// TryGetResource to return an object.
        /// </summary>
        public static bool HasTextExport(ResourceEntry5 entry)
        {
            return entry != null && ResourceTextWriter.IsResourceTypeSupported(entry.GetResourceType()) &&
                   (entry.GetResourceType() == Win32Resources.ResourceTypes.RT_MESSAGETABLE ||
                    entry.TryGetResource() != null);
        }

        /// <summary>
        /// Builds the text before showing the dialog. A parse failure therefore reports an error
        /// without asking for a path, and a null parsed resource returns with no message. The file
        /// is written as UTF-8 with a byte-order mark.
        /// </summary>
        public static void SaveAsText(
            IWin32Window owner, ResourceEntry5 entry)
        {
            string text;
            try
            {
                // Message tables are read from raw bytes by ResourceInfoCache. All other types are
                // described by ResourceTextWriter.
                if (entry.GetResourceType() == Win32Resources.ResourceTypes.RT_MESSAGETABLE)
                {
                    text = ResourceInfoCache.ParseMessageTable(entry.GetData());
                }
                else
                {
                    var resource = entry.TryGetResource();
                    if (resource == null)
                    {
                        return;
                    }

                    text = ResourceTextWriter.DescribeResource(resource);
                }
            }
            catch (Exception ex)
            {
                // The caption is the localized title with one table substring removed, the same
                // text as the dialog title below.
                ShowError(owner, LocalizedStrings.aqk().Replace(
                          StringTable.epw(2071037144),
                          string.Empty), ex);
                return;
            }

            using (var dialog = new SaveFileDialog())
            {
                dialog.Title = LocalizedStrings.aqk().Replace(
                    StringTable.epw(2071037144),
                    string.Empty);
                dialog.Filter = LocalizedStrings.asq();
                dialog.FileName = ResourceNames.GetFileName(entry) + StringTable.epw(2071003387);
                dialog.AddExtension = true;
                dialog.OverwritePrompt = true;
                if (dialog.ShowDialog(owner) != DialogResult.OK)
                {
                    return;
                }

                try
                {
                    File.WriteAllText(dialog.FileName, text,
                                      new UTF8Encoding(true));
                }
                catch (Exception ex)
                {
                    ShowError(owner, LocalizedStrings.aqk().Replace(
                              StringTable.epw(2071037144),
                              string.Empty), ex);
                }
            }
        }

        /// <summary>
        /// Writes a resource file that holds one RecordBlock with the entry's type, name, language
        /// and raw data. Failures in building the block and in writing share one error box.
        /// </summary>
        public static void SaveAsResourceFile(IWin32Window owner, ResourceEntry5 entry)
        {
            using (var dialog = new SaveFileDialog())
            {
                dialog.Title = LocalizedStrings.aql().Replace(
                    StringTable.epw(2071037144),
                    string.Empty);
                dialog.Filter = LocalizedStrings.asn();
                dialog.FileName = ResourceNames.GetFileName(entry) + StringTable.epw(2071048408);
                dialog.AddExtension = true;
                dialog.OverwritePrompt = true;
                if (dialog.ShowDialog(owner) != DialogResult.OK)
                {
                    return;
                }

                try
                {
                    var block = new RecordBlock(entry.GetTypeId(), entry.GetResourceName(), entry.GetLanguage(),
                                         entry.GetData());
                    ResourceWriter.WriteFile(dialog.FileName, new[] { block });
                }
                catch (Exception ex)
                {
                    ShowError(owner, LocalizedStrings.aql().Replace(
                              StringTable.epw(2071037144),
                              string.Empty), ex);
                }
            }
        }

        /// <summary>
        /// Dumps each entry into a subfolder, named after its type label, of a chosen folder. Two
        /// kinds of entry take a special branch: changed entries whose cached bytes pass
        /// IconCodec.kal, and renamed entries that have written images for their original language.
        /// All other entries write their raw data. Each failing entry adds to failedCount, and only
        /// the first error message is kept. The saved count passed to the summary is zero, so the
        /// summary appears only when something failed.
        /// </summary>
        public static void SaveResources(
            IWin32Window owner, IList<ResourceEntry5> resources)
        {
            // An empty or null list returns before any dialog is shown.
            if (resources == null || resources.Count == 0)
            {
                return;
            }

            var failedCount = 0;
            string lastError = null;
            // PickFolder returns false when the folder dialog is cancelled, and then no summary is
            // shown.
            if (!PickFolder(owner, LocalizedStrings.baq(), folder =>
                {
                    foreach (var entry in resources)
                    {
                        if (entry == null)
                        {
                            continue;
                        }

                        try
                        {
                            var typeFolder = Path.Combine(folder,
                                SanitizeFileName(ResourceNames.GetResourceLabel(entry.GetTypeId())));
                            Directory.CreateDirectory(typeFolder);
                            // A new set is made for each entry, so it only separates files of the
                            // same entry. Clashes with files from earlier entries are avoided by
                            // the File.Exists check in GetUniquePath.
                            var usedPaths = new HashSet<string>(
                                StringComparer.OrdinalIgnoreCase);
                            if ((entry.HasDataChanged() &&
                                 entry.GetCachedBytes() != null &&
                                 IconCodec.kal(entry.GetCachedBytes())) ||
                                (entry.IsRenamed() &&
                                 ResourceInfoCache.GetWrittenImages(
                                     entry.GetOriginalLanguageId(),
                                     out _) != null))
                            {
                                // Changed cached bytes are written under a fixed table base name
                                // and extension. This also happens when the entry reached this
                                // branch only because it was renamed.
                                if (entry.HasDataChanged() && entry.GetCachedBytes() != null)
                                {
                                    File.WriteAllBytes(
                                        GetUniquePath(typeFolder,
                                            StringTable.epw(2071053928),
                                            StringTable.epw(2071054514),
                                            usedPaths),
                                        entry.GetCachedBytes());
                                }

                                // An entry that reached this branch only through changed cached
                                // bytes stops here, after that one file.
                                if (!entry.IsRenamed())
                                {
                                    continue;
                                }

                                // Null from GetWrittenImages becomes an empty array, so both null
                                // and empty reach the throw, which counts this entry as failed.
                                var images = ResourceInfoCache.GetWrittenImages(
                                    entry.GetOriginalLanguageId(),
                                    out _) ??
                                          new byte[][] { };
                                if (images.Length == 0)
                                {
                                    throw new InvalidDataException(
                                        LocalizedStrings.bal());
                                }

                                var imagePaths = new string[images.Length];
                                for (var i = 0; i < images.Length; i++)
                                {
                                    // Every image gets a path. Group entries add the index through
                                    // a table format string, and other entries use an empty
                                    // extension. In both cases GetUniquePath adds a counter from 2
                                    // upward when a name repeats.
                                    imagePaths[i] = GetUniquePath(
                                        typeFolder, StringTable.epw(2071052415),
                                        entry.IsIconOrCursorGroup
                                            ? string.Format(
                                                StringTable.epw(2071052444), i)
                                            : string.Empty,
                                        usedPaths);
                                }

                                // The path for the entry itself is reserved after all the image
                                // paths, so it cannot take one of their names.
                                ResourceInfoCache.WriteImages(
                                    GetUniquePath(typeFolder, StringTable.epw(2071052468),
                                        StringTable.epw(2071054540),
                                        usedPaths),
                                    entry, imagePaths);
                            }
                            else
                            {
                                // Plain entries are named by ordinal digits or by the sanitized
                                // string name. The extension comes from the first true flag,
                                // checked in the order IsDetached2, IsMarked, IsLocked2, with a
                                // default table extension if none is set.
                                File.WriteAllBytes(
                                    GetUniquePath(typeFolder,
                                        entry.GetResourceName().IsOrdinal()
                                            ? entry.GetResourceName().GetOrdinal().ToString(
                                                CultureInfo.InvariantCulture)
                                            : SanitizeFileName(entry.GetResourceName().GetStringName()),
                                        entry.IsDetached2()
                                            ? StringTable.epw(2071054540)
                                            : entry.IsMarked()
                                                ? StringTable.epw(2071045950)
                                                : entry.IsLocked2()
                                                    ? StringTable.epw(2071044186)
                                                    : StringTable.epw(2071053697),
                                        usedPaths),
                                    entry.GetData());
                            }
                        }
                        catch (Exception ex)
                        {
                            failedCount++;
                            // ??= keeps the first message only; later failures change just the
                            // count.
                            lastError ??= ex.Message;
                        }
                    }
                }))
            {
                return;
            }

            ShowSummary(owner, LocalizedStrings.aqm().Replace(
                      StringTable.epw(2071037144),
                      string.Empty),
                         0, failedCount, lastError);
        }

        /// <summary>
        /// Writes the text description of each entry that has one into a chosen folder, as UTF-8
        /// with a byte-order mark, and then shows saved and failed counts. Null entries, string
        /// type ids, types that ResourceTextWriter does not support, and message tables are counted
        /// as failed without a message.
        /// </summary>
        public static void SaveResourcesToFolder(
            IWin32Window owner, IList<ResourceEntry5> resources, string prefix)
        {
            if (resources == null || resources.Count == 0)
            {
                return;
            }

            var savedCount = 0;
            var failedCount = 0;
            string lastError = null;
            if (!PickFolder(owner, LocalizedStrings.bar(), folder =>
                {
                    foreach (var entry in resources)
                    {
                        if (entry == null ||
                            !entry.GetTypeId().IsOrdinal() ||
                            !ResourceTextWriter.IsResourceTypeSupported(entry.GetResourceType()) ||
                            entry.GetResourceType() ==
                            Win32Resources.ResourceTypes.RT_MESSAGETABLE)
                        {
                            failedCount++;
                            continue;
                        }

                        try
                        {
                            // The file name is the type ordinal plus a table suffix and extension.
                            // A new set is built for each file, so only File.Exists keeps several
                            // entries of one type apart; the second file of a type gets counter 2.
                            File.WriteAllText(
                                GetUniquePath(folder, entry.GetTypeId().GetOrdinal() +
                                               StringTable.epw(2071035184),
                                    StringTable.epw(2071055029),
                                    new HashSet<string>(
                                        StringComparer.OrdinalIgnoreCase)),
                                ResourceTextWriter.DescribeResource(entry.TryGetResource()),
                                new UTF8Encoding(true));
                            savedCount++;
                        }
                        catch (Exception ex)
                        {
                            failedCount++;
                            lastError ??= ex.Message;
                        }
                    }
                }))
            {
                return;
            }

            ShowSummary(owner, LocalizedStrings.asj(), savedCount, failedCount, lastError);
        }

        /// <summary>
        /// Shows a folder browser. On OK it runs action with the selected path under a wait cursor,
        /// which finally restores, and returns true once the action finishes. An exception from
        /// action propagates out with no return value.
        /// </summary>
        private static bool PickFolder(
            IWin32Window owner, string description, Action<string> action)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.Description = description;
                dialog.ShowNewFolderButton = true;
                if (dialog.ShowDialog(owner) != DialogResult.OK)
                {
                    return false;
                }

                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    action(dialog.SelectedPath);
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }

                return true;
            }
        }

        /// <summary>
        /// Returns a table fallback name for a null or whitespace-only name. Otherwise it replaces
        /// invalid file-name characters with underscores, trims whitespace and trailing dots, and
        /// cuts the result to at most 80 characters. For example, "a:b. " becomes "a_b", and a
        /// 100-character name keeps its first 80 characters.
        /// </summary>
        private static string SanitizeFileName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return StringTable.epw(2071025466);
            }

            foreach (var invalid in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(invalid, '_');
            }

            // Dots are stripped after whitespace is trimmed, so a name made only of dots, such as
            // "...", ends up empty and takes the fallback.
            name = name.Trim().TrimEnd('.');
            if (name.Length == 0)
            {
                return StringTable.epw(2071025466);
            }

            return name.Length <= 80
                ? name
                : name.Substring(0, 80);
        }

        /// <summary>
        /// Returns folder plus baseName plus extension when neither usedPaths nor the disk has that
        /// path. Otherwise it tries baseName, a table separator, a counter starting at 2, then
        /// extension. For example, with "name" and ".dat", and name.dat already present, the next
        /// try is name, the separator, 2, then .dat.
        /// </summary>
        private static string GetUniquePath(
            string folder, string baseName,
            string extension, HashSet<string> usedPaths)
        {
            var path = Path.Combine(folder, baseName + extension);
            var counter = 2;
            // Every caller here builds the set with OrdinalIgnoreCase, while File.Exists follows
            // the file system's own rules.
            while (usedPaths.Contains(path) || File.Exists(path))
            {
                path = Path.Combine(
                    folder,
                    baseName + StringTable.epw(2071064489) +
                    counter + extension);
                counter++;
            }

            // The chosen path is recorded before any file exists, so a later call that shares the
            // set skips it even if nothing has been written there yet.
            usedPaths.Add(path);
            return path;
        }

        /// <summary>
        /// Does nothing when both counts are zero. Otherwise the message is a saved sentence
        /// (singular or counted), a table separator, a failed sentence (singular or counted), then
        /// the error after another separator. For example, 3 saved and 1 failed with an error gives
        /// the counted saved text, the separator, the single-failure text, the separator and the
        /// error, with a warning icon.
        /// </summary>
        private static void ShowSummary(
            IWin32Window owner, string caption, int savedCount,
            int failedCount, string error)
        {
            if (savedCount == 0 &&
                failedCount == 0)
            {
                return;
            }

            var message = string.Empty;
            if (savedCount > 0)
            {
                message = savedCount == 1
                    ? LocalizedStrings.baw()
                    : string.Format(LocalizedStrings.bax(), savedCount);
            }

            if (failedCount > 0)
            {
                if (message.Length > 0)
                {
                    message += StringTable.epw(2071035149);
                }

                message += failedCount == 1
                    ? LocalizedStrings.bay()
                    : string.Format(LocalizedStrings.baz(), failedCount);
                // The error text is added only together with failures; with zero failures it is
                // dropped.
                if (error != null)
                {
                    message = message + StringTable.epw(2071035149) +
                         error;
                }
            }

            // Any failure gives a warning icon; otherwise an information icon is shown.
            MessageBox.Show(
                owner, message, caption,
                MessageBoxButtons.OK,
                failedCount > 0
                    ? MessageBoxIcon.Warning
                    : MessageBoxIcon.Information);
        }

        /// <summary>
        /// True when the entry can be rendered as a bitmap or ResourceInfoCache returns info text
        /// for it. These are the two checks ShowPreview makes, in the same order.
        /// </summary>
        public static bool IsImageResource(ResourceEntry5 entry)
        {
            return entry != null &&
                   (ResourceImageHelper.CanRender(entry) ||
                    ResourceInfoCache.GetInfo(entry, out _, out _) != null);
        }

        /// <summary>
        /// Puts a preview on the clipboard. A renderable entry goes there as an image, otherwise
        /// the info text is copied, and a null text copies nothing. A renderable entry whose bitmap
        /// fails to load throws InvalidDataException, which is reported like any other error.
        /// </summary>
        public static void ShowPreview(
            IWin32Window owner, ResourceEntry5 entry)
        {
            try
            {
                if (ResourceImageHelper.CanRender(entry))
                {
                    using var bitmap = ResourceImageHelper.LoadBitmap(entry)
                                  ?? throw new InvalidDataException(LocalizedStrings.bba());
                    // The using declaration disposes the bitmap as soon as this method returns,
                    // right after SetImage.
                    ClipboardImages.SetImage(bitmap);
                    return;
                }

                var text = ResourceInfoCache.GetInfo(entry,
                                           out _,
                                           out _);
                if (text != null)
                {
                    ClipboardImages.SetText(text);
                }
            }
            catch (Exception ex)
            {
                ShowError(owner, LocalizedStrings.asd(), ex);
            }
        }

        /// <summary>
        /// Exports every live entry of document into per-type subfolders of a folder chosen with
        /// the caller's dialog. The loop runs inside the Shown handler of a modal ProgressForm, so
        /// the form is visible while the work runs. Each exception message is collected, and the
        /// final box lists at most the first 15.
        /// </summary>
        public static void ExportAllToFolder(
            IWin32Window owner, ResourceDocument document,
            FolderBrowserDialog folderDialog)
        {
                folderDialog.Description = string.Format(
                    LocalizedStrings.bas(), Path.GetFileName(document.GetFilePath()));
                folderDialog.ShowNewFolderButton = true;
                if (folderDialog.ShowDialog(owner) != DialogResult.OK)
                {
                    return;
                }

                var failedNames = new List<string>();
                var exportedCount = 0;
                // total is counted once, before the form opens, and passed to ProgressForm. The
                // loop enumerates GetLiveEntries again.
                var total = document.GetLiveEntries().Count();
                using (var
                       progressForm = new ProgressForm(
                           LocalizedStrings.ask(), total))
                {
                    // Work starts only once the modal form has been shown, because ShowDialog
                    // below does not return until the handler closes the form.
                    progressForm.Shown += (sender, e) =>
                        {
                            var index = 0;
                            Action<int, int> progressCallback = (done, current) =>
                                {
                                    var progressText =
                                        string.Format(
                                            LocalizedStrings.bbr(), current,
                                            document.GetLiveEntries().Count()) +
                                        Environment.NewLine +
                                        string.Format(
                                            "{0} of {1}",
                                            done,
                                            total);
                                };

                            foreach (var entry in document.GetLiveEntries())
                            {
                                if (entry == null)
                                {
                                    continue;
                                }

                                // index counts every non-null entry attempted, failures included.
                                // It is passed before each entry, so the last call reports total
                                // minus one when there are no null entries.
                                progressForm.UpdateProgress(index, total);

                                try
                                {
                                    var typeFolder = Path.Combine(
                                        folderDialog.SelectedPath,
                                        SanitizeFileName(ResourceNames.GetResourceLabel(entry.GetTypeId())));
                                    Directory.CreateDirectory(typeFolder);
                                    var usedPaths =
                                        new HashSet<string>(
                                            StringComparer
                                                .OrdinalIgnoreCase);

                                    // Unlike SaveResources, cached bytes that pass IconCodec.kal
                                    // are written, and then the renamed check below runs on its
                                    // own. A renamed entry with such bytes writes both sets of
                                    // files.
                                    if (entry.HasDataChanged() && entry.GetCachedBytes() != null &&
                                        IconCodec.kal(entry.GetCachedBytes()))
                                    {
                                        File.WriteAllBytes(
                                            GetUniquePath(
                                                typeFolder,
                                                StringTable.epw(2071053928),
                                                StringTable.epw(2071054514),
                                                usedPaths),
                                            entry.GetCachedBytes());
                                    }

                                    if (entry.IsRenamed())
                                    {
                                        // A renamed entry with no written images throws and is
                                        // counted as failed. SaveResources would write the raw
                                        // data for such an entry instead.
                                        var images = ResourceInfoCache.GetWrittenImages(
                                            entry.GetOriginalLanguageId(),
                                            out _) ??
                                                 new byte[][] { };
                                        if (images.Length ==
                                            0)
                                        {
                                            throw new
                                                InvalidDataException(
                                                    LocalizedStrings.bal());
                                        }

                                        var imagePaths =
                                            new string[images.Length];
                                        for (var i = 0; i < images.Length; i++)
                                        {
                                            // Unless IsIconOrCursorGroup is set, only the image at index
                                            // UnnumberedImageIndex gets a path and the other slots stay null.
                                            if (!entry.IsIconOrCursorGroup && i != ResourceInfoCache.UnnumberedImageIndex)
                                            {
                                                continue;
                                            }

                                            imagePaths[i] =
                                                entry.IsIconOrCursorGroup
                                                    ? GetUniquePath(
                                                        typeFolder,
                                                        StringTable.epw(2071052415),
                                                        string.Format(
                                                            StringTable.epw(2071052444),
                                                            i),
                                                        usedPaths)
                                                    : GetUniquePath(
                                                        typeFolder,
                                                        StringTable.epw(2071052415),
                                                        string.Empty,
                                                        usedPaths);
                                        }

                                        // The entry's own path is reserved after all image paths;
                                        // null slots are passed to WriteImages as they are.
                                        ResourceInfoCache.WriteImages(
                                            GetUniquePath(
                                                typeFolder,
                                                StringTable.epw(2071052468),
                                                StringTable.epw(2071054540),
                                                usedPaths),
                                            entry, imagePaths);
                                    }
                                    else
                                    {
                                        // Entries that are not renamed always write their raw data
                                        // here, even after the cached-bytes file above.
                                        // SaveResources writes only the cached file in that case.
                                        File.WriteAllBytes(
                                            GetUniquePath(
                                                typeFolder,
                                                SanitizeFileName(ResourceNames.GetFileName(entry)),
                                                ResourceNames.GetDataKind(entry),
                                                usedPaths),
                                            entry.GetData());
                                    }

                                    // Counts entries, not files. An entry that throws after
                                    // writing an earlier file counts as failed.
                                    exportedCount++;
                                }
                                catch (Exception ex)
                                {
                                    // failedNames holds exception messages, not entry names.
                                    failedNames.Add(ex.Message);
                                }

                                index++;
                            }

                            // Setting DialogResult on the modal form closes it and lets ShowDialog
                            // below return.
                            progressForm.DialogResult = DialogResult.OK;
                        };
                    progressForm.ShowDialog(owner);
                }

                // The singular or plural text is chosen by exportedCount and formatted with the
                // count and the chosen folder.
                var message =
                    string.Format(exportedCount == 1
                        ? LocalizedStrings.bat()
                        : LocalizedStrings.bau(),
                        exportedCount,
                        folderDialog.SelectedPath);
                // Failures add their count and up to 15 messages joined by a table separator; any
                // further messages are left out.
                if (failedNames.Count > 0)
                {
                    message += string.Format(LocalizedStrings.bav(), 
                        failedNames.Count,
                        string.Join(StringTable.epw(2071068345),
                            failedNames.Take(15)));
                }

                MessageBox.Show(owner, message, LocalizedStrings.ask(),
                                MessageBoxButtons.OK,
                                failedNames.Count > 0
                                    ? MessageBoxIcon.Warning
                                    : MessageBoxIcon.Information);
        }

        /// <summary>
        /// Builds a plain-text report and shows it in a 620 by 380 MessageDialog. The report gives
        /// the type label, the name, the language name and value, the data length, the changed
        /// length and rename details when present, the state and the project path. Then it adds the
        /// resource class for unknown types, one directory line per image for groups, or the bitmap
        /// size and header fields for renderable entries. Nothing here catches exceptions, so a
        /// failing lookup propagates to the caller.
        /// </summary>
        public static void ShowProperties(
            IWin32Window owner, ResourceEntry5 entry)
        {
            var text = new StringBuilder();
            text.AppendLine(string.Format(
                LocalizedStrings.bbb(), ResourceNames.GetResourceLabel(entry.GetTypeId())));
            // An ordinal name shows the number followed by a table format of the same number. A
            // string name is placed between two copies of a table string.
            text.AppendLine(string.Format(
                LocalizedStrings.bbc(),
                entry.GetResourceName().IsOrdinal()
                    ? entry.GetResourceName().GetOrdinal() +
                      string.Format(StringTable.epw(2071035184),
                          entry.GetResourceName().GetOrdinal())
                    : StringTable.epw(2071040139) +
                      entry.GetResourceName().GetStringName() +
                      StringTable.epw(2071040139)));
            text.AppendLine(string.Format(
                LocalizedStrings.bbd(), ResourceNames.GetLanguageName(entry.GetLanguage()), entry.GetLanguage()));
            text.AppendLine(string.Format(
                LocalizedStrings.bbe(), entry.GetData().Length));
            // The cached length is shown only when cached bytes exist and the data has changed.
            if (entry.GetCachedBytes() != null && entry.HasDataChanged())
            {
                text.AppendLine(string.Format(
                    LocalizedStrings.bbf(), entry.GetCachedBytes().Length));
            }

            if (entry.IsRenamed())
            {
                text.AppendLine(string.Format(
                    LocalizedStrings.bbg(), entry.GetName(), entry.GetOriginalLanguageId()));
            }

            // Shows only the first true flag, checked in the order IsDetached2, IsMarked,
            // IsChanged, with a fallback text when none is set.
            var state = entry.IsDetached2()
                ? LocalizedStrings.bbo()
                : entry.IsMarked()
                    ? LocalizedStrings.bbp()
                    : entry.IsChanged()
                        ? LocalizedStrings.bbq()
                        : LocalizedStrings.bbr();

            text.AppendLine(string.Format(
                LocalizedStrings.bbh(), state));
            text.AppendLine(string.Format(
                LocalizedStrings.bbi(), entry.GetProject().GetFilePath()));
            text.AppendLine();
            var resource = entry.TryGetResource();
            // For types that ResourceFactory treats as unknown, the line gives the parsed object's
            // runtime class name, or a localized placeholder when TryGetResource returned null.
            if (ResourceFactory.IsUnknownResource(entry.GetTypeId()))
            {
                text.AppendLine(string.Format(
                    LocalizedStrings.bbj(), resource == null
                                  ? LocalizedStrings.bbk()
                                  : resource.GetType().Name));
            }

            if (ResourceImageHelper.IsGroupResource(entry))
            {
                text.AppendLine(LocalizedStrings.bbl());
                foreach (var iconEntry in ResourceImageHelper.GetIconEntries(entry))
                {
                    // Cursor groups add a suffix with each entry's Planes and Flags from a table
                    // format. Icon groups add nothing.
                    var hotspot = ResourceImageHelper.IsCursorResource(entry)
                        ? string.Format(
                            StringTable.epw(2071035169), iconEntry.Definition.Planes,
                            iconEntry.Definition.Flags)
                        : string.Empty;
                    text.AppendFormat(
                            StringTable.epw(2071035225), iconEntry.Code, iconEntry.Definition,
                            hotspot)
                        .AppendLine();
                }
            }
            else
            {
                if (ResourceImageHelper.CanRender(entry))
                {
                    // A null bitmap skips the size line but still allows the bitmap-header line
                    // below.
                    using var bitmap = ResourceImageHelper.LoadBitmap(entry);
                    if (bitmap != null)
                    {
                        text.AppendLine(string.Format(
                            LocalizedStrings.bbm(), bitmap.Width,
                            bitmap.Height));
                    }

                    // Header details are shown only for RT_BITMAP data of at least 16 bytes;
                    // shorter data skips the line.
                    if (entry.GetResourceType() ==
                        Win32Resources.ResourceTypes.RT_BITMAP &&
                        entry.GetData().Length >= 16)
                    {
                        var info =
                            IconCodec.ParseImageInfo(entry.GetData());
                        text.AppendLine(string.Format(
                            LocalizedStrings.bbn(), info.BottomMargin,
                            info.LeftMargin,
                            info.HeaderHeight));
                    }
                }
            }

            MessageDialog.ShowMessage(owner, string.Format(
                       LocalizedStrings.bbs(), entry),
                   text.ToString(), 620,
                   380);
        }

        /// <summary>
        /// Shows only the exception's message, with an error icon, under caption. The stack trace
        /// and inner exceptions are not shown.
        /// </summary>
        public static void ShowError(
            IWin32Window owner, string caption, Exception exception)
        {
            MessageBox.Show(owner, exception.Message, caption,
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Runs one of two other edit actions, depending on which table-named attributes the document's
    /// highlighter declares. TrimLinePrefixAction runs when the first attribute exists; otherwise
    /// ReplaceTextAction runs when the second exists. A read-only context, or a highlighter with
    /// neither attribute, does nothing.
    /// </summary>
    public sealed class ShortcutEditAction : TextEditorPlus.Actions.EditAction
    {
        public ShortcutEditAction()
        {
        }

        public override void Execute(
            EditorContext context)
        {
            if (context.IsReadOnly())
            {
                return;
            }

            if (context.GetDocument().GetHighlighter().GetAttributes().ContainsKey(
                StringTable.epw(2070970595)))
            {
                new TrimLinePrefixAction().Execute(context);
            }
            else if (context.GetDocument().GetHighlighter().GetAttributes().ContainsKey(
                         StringTable.epw(2070970589)) &&
                     context.GetDocument().GetHighlighter().GetAttributes().ContainsKey(
                         StringTable.epw(2070970589)))
            {
                new ReplaceTextAction().Execute(context);
            }
        }
    }

    /// <summary>
    /// Holds two integers with plain getters and setters. ReadFlagByte is overridden to always
    /// return 3.
    /// </summary>
    internal sealed class PointState : ByteStatusBase
    {
        private int firstValue;

        private int secondValue;

        public PointState()
        {
        }

        public int GetFirstValue()
        {
            return firstValue;
        }

        public void SetFirstValue(int value)
        {
            firstValue = value;
        }

        public int GetSecondValue()
        {
            return secondValue;
        }

        public void SetSecondValue(int value)
        {
            secondValue = value;
        }

        public override byte ReadFlagByte()
        {
            return 3;
        }
    }

    /// <summary>
    /// A named flag pattern tested against a flags word. The mask chooses between an exact match
    /// under the mask and an all-bits-set test.
    /// </summary>
    public sealed class FlagMask
    {
        private string name;

        private uint value;

        private uint mask;

        /// <summary>
        /// mask defaults to 0, which selects the all-bits-of-value test in Matches.
        /// </summary>
        public FlagMask(string name, uint value,
                  uint mask = 0u)
        {
            SetName(name);
            SetValue(value);
            SetMask(mask);
        }

        public string GetName()
        {
            return name;
        }

        private void SetName(string newName)
        {
            name = newName;
        }

        public uint GetValue()
        {
            return value;
        }

        private void SetValue(uint newValue)
        {
            value = newValue;
        }

        public uint GetMask()
        {
            return mask;
        }

        private void SetMask(uint newMask)
        {
            mask = newMask;
        }

        /// <summary>
        /// With a non-zero mask, the bits under the mask must equal value exactly. For example,
        /// value 0x4 with mask 0x6 matches flags 0x5 but not 0x6. With mask 0, value 0x3 matches
        /// 0x7 but not 0x1.
        /// </summary>
        public bool Matches(uint flags)
        {
            if (GetMask() != 0u)
            {
                return (flags & GetMask()) == GetValue();
            }

            // The non-zero check stops a zero value from matching every flags word, since flags &
            // 0 is always 0.
            return (flags & GetValue()) == GetValue() &&
                   GetValue() != 0u;
        }

        /// <summary>
        /// Returns the name as the display text.
        /// </summary>
        public override string ToString()
        {
            return GetName();
        }
    }

    /// <summary>
    /// Plain holder for a resource type, its raw data, optional icon images and a segment array.
    /// The fields are internal and stay unset until assigned.
    /// </summary>
    public sealed class ResourceBlob
    {
        internal Win32Resources.ResourceTypes Type;

        internal byte[] Data;

        internal List<IconImage2> Icons;

        internal byte[][] Segments;

        public ResourceBlob()
        {
        }

        /// <summary>
        /// Tests only for a non-null list, so an empty list still counts as having icons.
        /// </summary>
        internal bool HasIcons()
        {
            return Icons != null;
        }
    }

    /// <summary>
    /// Event data carrying one TabPage. The page is set in the constructor and has no public
    /// setter.
    /// </summary>
    public sealed class TabPageEventArgs : EventArgs
    {
        private TabPage page;

        public TabPageEventArgs(TabPage page)
        {
            SetPage(page);
        }

        public TabPage GetPage()
        {
            return page;
        }

        private void SetPage(TabPage newPage)
        {
            page = newPage;
        }
    }

    /// <summary>
    /// Per-color caches of GDI+ objects. Each getter returns the same instance for a color on every
    /// call and creates it on first use, under that dictionary's own lock. The objects are shared
    /// by all callers, so a caller must not dispose them or change their properties.
    /// </summary>
    public sealed class GraphicsCache
    {
        public GraphicsCache()
        {
        }

        private static Dictionary<Color, Brush> brushes =
            new Dictionary<Color, Brush>();

        private static Dictionary<Color, Pen> pens =
            new Dictionary<Color, Pen>();

        private static Dictionary<Color, Pen> dashedPens
            = new Dictionary<Color, Pen>();

        /// <summary>
        /// Dash and gap lengths of one pen width each, used for every dashed pen.
        /// </summary>
        private static readonly float[] DashPattern = new[]
        {
            1f, 1f,
            1f, 1f,
        };

        /// <summary>
        /// The lock covers both the lookup and the insert, so two threads asking for a new color
        /// end up with one brush, and Add never sees a duplicate key.
        /// </summary>
        public static Brush GetBrush(Color color)
        {
            lock (brushes)
            {
                if (!brushes.TryGetValue(color,
                                               out var brush))
                {
                    brush = new SolidBrush(color);
                    brushes.Add(color, brush);
                }

                return brush;
            }
        }

        /// <summary>
        /// Solid pens are created with the default width and cached under the same per-dictionary
        /// lock scheme as brushes.
        /// </summary>
        public static Pen GetPen(Color color)
        {
            lock (pens)
            {
                if (!pens.TryGetValue(color, out var pen))
                {
                    pen = new Pen(color);
                    pens.Add(color, pen);
                }

                return pen;
            }
        }

        /// <summary>
        /// Dashed pens have their own dictionary, so one color can have both a solid and a dashed
        /// pen.
        /// </summary>
        public static Pen GetDashedPen(Color color)
        {
            lock (dashedPens)
            {
                if (!dashedPens.TryGetValue(color, out var pen))
                {
                    pen = new Pen(color);
                    pen.DashPattern = DashPattern;
                    dashedPens.Add(color, pen);
                }

                return pen;
            }
        }
    }
