/*
 * Turns parsed dialog, menu, string, accelerator and version resources into script-like text, and
 * builds resource bytes back from script text. DescribeResource picks a describer by the object's
 * runtime type. Each describer appends lines to a StringBuilder and shares FormatName, FormatId
 * and FormatFlags, the last of which expands a number into enum member names. The build direction
 * creates a ResourceScanner, which preprocesses and tokenizes in its constructor, then calls one
 * Build method chosen by type, then Finish, and only then serializes. The static constructor fills
 * the shared symbol table and flag type list once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>Converts resources to their script text and builds resources from script text.</summary>
public static partial class ResourceTextWriter
{
    /// <summary>
    /// Maps symbol names, compared case-insensitively, to numeric values; it is filled once by the
    /// static constructor, and several names share the same value.
    /// </summary>
    private static readonly Dictionary<string, long> SymbolValues;
    /// <summary>
    /// Assigned once in the static constructor.
    /// </summary>
    private static readonly Type[] FlagTypes;

    /// <summary>Determines whether the specified resource type is supported.</summary>
    /// <param name="type">The resource type.</param>
    /// <returns><c>true</c> if the resource type is supported; otherwise, <c>false</c>.</returns>
    public static bool IsResourceTypeSupported(Win32Resources.ResourceTypes type)
    {
        // Passes the type as the single argument to the runtime host's invoker and unboxes the
        // returned object as bool, so a result of any other type throws InvalidCastException.
        object[] ap = new object[1];
        ap[0] = type;
        return (bool)RuntimeHost.GetInvoker().Invoke(RuntimeHost.GetHandle(), "ToString", ap);
    }

    /// <summary>Gets the string representation of the specified resource.</summary>
    /// <param name="resource">The instance that represents a resource.</param>
    /// <returns>The string representation of the specified resource</returns>
    /// <exception cref="System.InvalidOperationException">The resource kind is not supported.</exception>
    public static string DescribeResource(ResourceEntry2 resource)
    {
        // Types are tested in a fixed order and the first match wins; string pages format
        // themselves through their own ToString.
        DialogTemplate2 y = resource as DialogTemplate2;
        if(y != null)
        {
            return ResourceTextWriter.DescribeDialog(y);
        }
        MenuResource z = resource as MenuResource;
        if(z != null)
        {
            return ResourceTextWriter.DescribeMenu(z);
        }
        StringPage aa = resource as StringPage;
        if(aa != null)
        {
            return aa.ToString();
        }
        AcceleratorTable ab = resource as AcceleratorTable;
        if(ab != null)
        {
            return ResourceTextWriter.DescribeAccelerators(ab);
        }
        VersionResource ad = resource as VersionResource;
        if(ad != null)
        {
            return ResourceTextWriter.DescribeVersion(ad);
        }
        // Any other resource kind, including null, reaches this throw.
        throw new InvalidOperationException(StringTable.GetResourceString(2071046760));
    }

    /// <summary>Builds the data of a resource of the specified type from its script text.</summary>
    /// <returns>The array of <see cref="T:System.Byte"/> that contains the resource data.</returns>
    public static byte[] BuildResource(Win32Resources.ResourceTypes type, string name, bool fileFormat, ResourceId constant)
    {
        // Same as BuildResourceData with no type name passed to the scanner.
        return ResourceTextWriter.BuildResourceData(type, name, fileFormat, constant, null);
    }

    /// <summary>Builds the data of a resource of the specified type from its script text.</summary>
    /// <returns>The array of <see cref="T:System.Byte"/> that contains the resource data.</returns>
    /// <exception cref="System.FormatException">The resource type is not supported.</exception>
    public static byte[] BuildResourceData(Win32Resources.ResourceTypes type, string name, bool fileFormat, ResourceId constant, string typeName)
    {
        // The constructor already preprocesses and tokenizes the text; a null name is treated as
        // empty.
        ResourceTextWriter.ResourceScanner builder = new ResourceTextWriter.ResourceScanner(name??string.Empty, typeName);
        ResourceEntry2 ret;
        // fileFormat reaches every builder except the version one, and only the string table
        // builder receives constant.
        switch(type)
        {
        case Win32Resources.ResourceTypes.RT_DIALOG:
            ret = builder.BuildDialog(fileFormat);
            break;
        case Win32Resources.ResourceTypes.RT_MENU:
            ret = builder.BuildMenu(fileFormat);
            break;
        case Win32Resources.ResourceTypes.RT_STRING:
            ret = builder.BuildStringTable(fileFormat, constant);
            break;
        case Win32Resources.ResourceTypes.RT_ACCELERATOR:
            ret = builder.BuildAccelerators(fileFormat);
            break;
        case Win32Resources.ResourceTypes.RT_VERSION:
            ret = builder.BuildVersion();
            break;
        default:
            // An unsupported type throws here, so neither Finish nor serialization runs for it.
            throw new FormatException(StringTable.GetResourceString(2071046760));
        }
        builder.Finish();
        return ret.SerializeToBytes();
    }

    /// <summary>Lists the resources defined in the specified script text.</summary>
    public static List<ResourceTextWriter.ResourceRecord> ListResources(string name, string typeName)
    {
        // The scanner is created in list-only mode; a null type name reaches the constructor
        // unchanged, but CollectResources receives it as empty.
        ResourceTextWriter.ResourceScanner scanner = new ResourceTextWriter.ResourceScanner(name ?? string.Empty, typeName, true);
        return scanner.CollectResources(typeName ?? string.Empty);
    }

    static ResourceTextWriter()
    {
        // Keys compare case-insensitively and Add throws on a duplicate key, so two resource
        // strings differing only in case would make the type initializer fail and leave every
        // member of this class unusable.
        Dictionary<string, long> symbols = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        symbols.Add(StringTable.GetResourceString(2071048146), 1L);
        symbols.Add(StringTable.GetResourceString(2071048131), 2L);
        symbols.Add(StringTable.GetResourceString(2071048178), 4L);
        symbols.Add(StringTable.GetResourceString(2071048173), 8L);
        symbols.Add(StringTable.GetResourceString(2071047963), 0x10L);
        symbols.Add(StringTable.GetResourceString(2071047996), 0x20L);
        symbols.Add(StringTable.GetResourceString(2071048016), 0x40L);
        symbols.Add(StringTable.GetResourceString(2071048013), 0x80L);
        symbols.Add(StringTable.GetResourceString(2071048059), 0x100L);
        symbols.Add(StringTable.GetResourceString(2071046302), 0x200L);
        symbols.Add(StringTable.GetResourceString(2071046324), 0x400L);
        symbols.Add(StringTable.GetResourceString(2071046312), 0x800L);
        symbols.Add(StringTable.GetResourceString(2071046342), 0x1000L);
        symbols.Add(StringTable.GetResourceString(2071046392), 0x2000L);
        symbols.Add(StringTable.GetResourceString(2071046377), 0x4000L);
        symbols.Add(StringTable.GetResourceString(2071046169), 0x8000L);
        // This name maps to a combined mask rather than a single bit.
        symbols.Add(StringTable.GetResourceString(2071046196), 0xA00003L);
        symbols.Add(StringTable.GetResourceString(2071046183), 0x1L);
        symbols.Add(StringTable.GetResourceString(2071046224), 0x2L);
        symbols.Add(StringTable.GetResourceString(2071046211), 0x3L);
        symbols.Add(StringTable.GetResourceString(2071046266), 0x10L);
        symbols.Add(StringTable.GetResourceString(2071046547), 0x20L);
        symbols.Add(StringTable.GetResourceString(2071046583), 0x40L);
        symbols.Add(StringTable.GetResourceString(2071046573), 0x80L);
        symbols.Add(StringTable.GetResourceString(2071046618), 0x100L);
        symbols.Add(StringTable.GetResourceString(2071046601), 0x200L);
        symbols.Add(StringTable.GetResourceString(2071046630), 0x400L);
        symbols.Add(StringTable.GetResourceString(2071046425), 0x800L);
        symbols.Add(StringTable.GetResourceString(2071046451), 0x2000L);
        symbols.Add(StringTable.GetResourceString(2071046447), 0x4000L);
        // Values from here repeat ones used above, and several names share 0x02, 0x04 or 0x08;
        // only the names must be unique.
        symbols.Add(StringTable.GetResourceString(2071046491), 0x00L);
        symbols.Add(StringTable.GetResourceString(2071046474), 0x01L);
        symbols.Add(StringTable.GetResourceString(2071046521), 0x02L);
        symbols.Add(StringTable.GetResourceString(2071046804), 0x02L);
        symbols.Add(StringTable.GetResourceString(2071046784), 0x04L);
        symbols.Add(StringTable.GetResourceString(2071046846), 0x04L);
        symbols.Add(StringTable.GetResourceString(2071046827), 0x02L);
        symbols.Add(StringTable.GetResourceString(2071046857), 0x04L);
        symbols.Add(StringTable.GetResourceString(2071046891), 0x08L);
        symbols.Add(StringTable.GetResourceString(2071046661), 0x10L);
        symbols.Add(StringTable.GetResourceString(2071046704), 0x08L);
        symbols.Add(StringTable.GetResourceString(2071046694), 0x01L);
        symbols.Add(StringTable.GetResourceString(2071046699), 0x02L);
        symbols.Add(StringTable.GetResourceString(2071046746), 0x20L);
        symbols.Add(StringTable.GetResourceString(2071046773), 0x40L);
        symbols.Add(StringTable.GetResourceString(2071046757), 0x4000L);
        ResourceTextWriter.SymbolValues = symbols;
        // Thirteen enum types covering window, dialog, control, menu, accelerator, key and version
        // flags.
        ResourceTextWriter.FlagTypes = new Type[]{typeof(NativeStructs.WindowStyles), typeof(NativeStructs.DialogStyles), typeof(NativeStructs.ExtendedDialogStyles), typeof(NativeStructs.ButtonControlStyles), typeof(NativeStructs.EditControlStyles), typeof(NativeStructs.StaticControlStyles), typeof(NativeStructs.MenuFlags), typeof(NativeStructs.AcceleratorVirtualKey), typeof(NativeStructs.VirtualKeys), typeof(VersionEnums.FileFlags), typeof(VersionEnums.FileOs), typeof(VersionEnums.FileType), typeof(VersionEnums.FileSubType)};
    }

    private static string DescribeDialog(DialogTemplate2 instance)
    {
        // A template without parsed data cannot be described and throws.
        DialogBase dialog = instance.GetData();
        if(dialog == null)
        {
            throw new InvalidOperationException(StringTable.GetResourceString(2071047051));
        }
        // A DialogTemplate is the extended form; it selects the header keyword and adds help id
        // output plus font weight, italic and charset.
        bool isEx = dialog is DialogTemplate;
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(ResourceTextWriter.FormatName(instance.GetResourceName())).Append(isEx ? StringTable.GetResourceString(2071047108) : StringTable.GetResourceString(2071047125));
        // The header line carries the raw style and extended style numbers plus width and height,
        // formatted with the invariant culture.
        stringBuilder.AppendFormat(CultureInfo.InvariantCulture, StringTable.GetResourceString(2071040034), dialog.GetStyle(), dialog.GetExStyle(), dialog.GetWidth(), dialog.GetHeight());
        // The help id is written only for extended dialogs, and only when it is nonzero.
        if(isEx)
        {
            uint helpId = (dialog as DialogTemplate).HelpId;
            if(helpId != 0x00)
            {
                stringBuilder.Append(StringTable.GetResourceString(2071037266)).Append(helpId.ToString(CultureInfo.InvariantCulture));
            }
        }
        stringBuilder.AppendLine();
        // Symbolic style lines are written only for nonzero values, because the header line
        // already holds the raw numbers.
        if(dialog.GetStyle() != 0x00)
        {
            // Window styles are searched before dialog styles, so a dialog style whose bits window
            // styles already named is skipped.
            stringBuilder.AppendLine(StringTable.GetResourceString(2071040091) + ResourceTextWriter.FormatFlags(dialog.GetStyle(), new Type[]{typeof(NativeStructs.WindowStyles), typeof(NativeStructs.DialogStyles)}));
        }
        if(dialog.GetExStyle() != 0x00)
        {
            stringBuilder.AppendLine(StringTable.GetResourceString(2071040072) + ResourceTextWriter.FormatFlags(dialog.GetExStyle(), new Type[]{typeof(NativeStructs.ExtendedDialogStyles)}));
        }
        // Caption, class and menu lines appear only when present; the caption is escaped and
        // quoted, while class and menu go through FormatId so ordinals print as numbers.
        if(dialog.GetCaption() != null)
        {
            stringBuilder.AppendLine(StringTable.GetResourceString(2071047157) + StringPage.EscapeString(dialog.GetCaption()) + StringTable.GetResourceString(2071040139));
        }
        if(dialog.GetWindowClass() != null)
        {
            stringBuilder.AppendLine(StringTable.GetResourceString(2071047141) + ResourceTextWriter.FormatId(dialog.GetWindowClass()));
        }
        if(dialog.GetMenu() != null)
        {
            stringBuilder.AppendLine(StringTable.GetResourceString(2071047145) + ResourceTextWriter.FormatId(dialog.GetMenu()));
        }
        // A font line is written when style bit 0x40 is set or a font name exists; for example, a
        // style with 0x40 and no font name yields the size with an empty quoted name.
        if((dialog.GetStyle() & 0x40u) != 0x00 || !string.IsNullOrEmpty(dialog.GetFontName()))
        {
            DialogTemplate dialogEx = dialog as DialogTemplate;
            stringBuilder.AppendFormat(CultureInfo.InvariantCulture, StringTable.GetResourceString(2071040107), dialog.GetFontSize(), StringPage.EscapeString(dialog.GetFontName() ?? string.Empty));
            if(dialogEx != null)
            {
                // Weight, italic as 1 or 0, and charset exist only on the extended form.
                stringBuilder.AppendFormat(CultureInfo.InvariantCulture, StringTable.GetResourceString(2071046942), dialogEx.FontWeight, dialogEx.Italic ? 0x01 : 0x00, dialogEx.CharSet);
            }
            stringBuilder.AppendLine();
        }
        stringBuilder.AppendLine(StringTable.GetResourceString(2071041477));
        // Controls are listed one per line between the begin and end marker strings, in stored
        // order.
        foreach(DialogItemRecord controlInfo in dialog.GetControls())
        {
            stringBuilder.AppendLine(StringTable.GetResourceString(2071046964) + ResourceTextWriter.DescribeControl(controlInfo));
        }
        stringBuilder.AppendLine(StringTable.GetResourceString(2071041532));
        return stringBuilder.ToString();
    }

    private static string DescribeControl(DialogItemRecord instance)
    {
        string className = ResourceTextWriter.GetControlClassName(instance);
        int controlId = ResourceTextWriter.GetControlId(instance);
        // The generic class name gets the longest form: quoted class text from ItemClassName,
        // symbolic and raw styles, the two small fields and the symbolic extended style.
        if(className == StringTable.GetResourceString(2071044225))
        {
            return string.Format(CultureInfo.InvariantCulture, StringTable.GetResourceString(2071046975), ResourceTextWriter.FormatId(instance.Primary()), controlId, StringTable.GetResourceString(2071040139) + StringPage.EscapeString(instance.ItemClassName()) + StringTable.GetResourceString(2071040139), ResourceTextWriter.FormatFlags(instance.GetStyle(), new Type[]{typeof(NativeStructs.WindowStyles), typeof(NativeStructs.ButtonControlStyles), typeof(NativeStructs.EditControlStyles), typeof(NativeStructs.StaticControlStyles)}), instance.GetStyle(), instance.GetExStyle(), instance.ReadShort(), instance.ReadSmallField(), ResourceTextWriter.FormatFlags(instance.GetExStyle(), new Type[]{typeof(NativeStructs.ExtendedDialogStyles)}));
        }
        // Computed once and reused by both remaining formats.
        string styleText = ResourceTextWriter.FormatFlags(instance.GetStyle(), new Type[]{typeof(NativeStructs.WindowStyles), typeof(NativeStructs.ButtonControlStyles), typeof(NativeStructs.EditControlStyles), typeof(NativeStructs.StaticControlStyles)});
        // These are the names GetControlClassName returns for atoms 0x81, 0x83, 0x85 and 0x84;
        // their lines leave out the Primary id, which every other named class includes.
        if(className == StringTable.GetResourceString(2071044514) || className == StringTable.GetResourceString(2071044576) || className == StringTable.GetResourceString(2071044374) || className == StringTable.GetResourceString(2071044357))
        {
            return string.Format(CultureInfo.InvariantCulture, StringTable.GetResourceString(2071047025), className, controlId, instance.GetStyle(), instance.GetExStyle(), instance.ReadShort(), instance.ReadSmallField(), styleText);
        }
        else
        {
            return string.Format(CultureInfo.InvariantCulture, StringTable.GetResourceString(2071049368), className, ResourceTextWriter.FormatId(instance.Primary()), controlId, instance.GetStyle(), instance.GetExStyle(), instance.ReadShort(), instance.ReadSmallField(), styleText);
        }
    }

    /// <summary>
    /// Only the two control record types carry an id; anything else is reported as 0.
    /// </summary>
    private static int GetControlId(DialogItemRecord instance)
    {
        DialogItemEntry entry = instance as DialogItemEntry;
        if(entry != null)
        {
            return entry.ControlId();
        }
        DialogControl control = instance as DialogControl;
        if(control != null)
        {
            return control.ControlId();
        }
        return 0x00;
    }

    private static string GetControlClassName(DialogItemRecord instance)
    {
        // A nonzero extended style, or a class that is missing or given by name rather than
        // ordinal, forces the generic class name, so such controls use the long format in
        // DescribeControl.
        if(instance.GetExStyle() != 0x00 || instance.Secondary() == null || !instance.Secondary().IsOrdinal())
        {
            return StringTable.GetResourceString(2071044225);
        }
        uint atom = (uint)instance.Secondary().GetOrdinal();
        // Only the low four bits of the style pick a variant within the atom 0x80 and 0x82
        // classes.
        uint subtype = instance.GetStyle() & 0x0Fu;
        // For example, atom 0x80 with style 0x50010003 gives subtype 3; subtypes 0, 8 and 10 to 15
        // fall to the default name.
        if(atom == 0x80u)
        {
            switch(subtype)
            {
            case 1:
                return StringTable.GetResourceString(2071044105);
            case 2:
                return StringTable.GetResourceString(2071044133);
            case 3:
                return StringTable.GetResourceString(2071044180);
            case 4:
                return StringTable.GetResourceString(2071044167);
            case 5:
                return StringTable.GetResourceString(2071044209);
            case 6:
                return StringTable.GetResourceString(2071044198);
            case 7:
                return StringTable.GetResourceString(2071044503);
            case 9:
                return StringTable.GetResourceString(2071044486);
            default:
                return StringTable.GetResourceString(2071044120);
            }
        }
        if(atom == 0x81u)
        {
            return StringTable.GetResourceString(2071044514);
        }
        // Atom 0x82 distinguishes subtypes 1 to 3; the others use the default name.
        if(atom == 0x82u)
        {
            switch(subtype)
            {
            case 1:
                return StringTable.GetResourceString(2071044549);
            case 2:
                return StringTable.GetResourceString(2071044553);
            case 3:
                return StringTable.GetResourceString(2071044605);
            default:
                return StringTable.GetResourceString(2071044561);
            }
        }
        if(atom == 0x83u)
        {
            return StringTable.GetResourceString(2071044576);
        }
        if(atom == 0x85u)
        {
            return StringTable.GetResourceString(2071044374);
        }
        if(atom == 0x84u)
        {
            return StringTable.GetResourceString(2071044357);
        }
        // Ordinal atoms outside 0x80 to 0x85 get the generic name.
        return StringTable.GetResourceString(2071044225);
    }

    private static string DescribeMenu(MenuResource instance)
    {
        // A menu resource without parsed data throws rather than producing an empty block.
        if(instance.GetMenuData() == null)
        {
            throw new InvalidOperationException(StringTable.GetResourceString(2071049388));
        }
        // The data's runtime type selects both the header keyword and which AppendMenuItems
        // overload walks the items; data of neither type gives an empty body between the markers.
        PopupMenu popupMenu = instance.GetMenuData() as PopupMenu;
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(ResourceTextWriter.FormatName(instance.GetResourceName())).Append(popupMenu != null ? StringTable.GetResourceString(2071049456) : StringTable.GetResourceString(2071049420)).AppendLine();
        stringBuilder.AppendLine(StringTable.GetResourceString(2071041477));
        if(popupMenu != null)
        {
            // Top-level items start at depth 1, so they are indented four spaces.
            ResourceTextWriter.AppendMenuItems(stringBuilder, popupMenu.GetItems(), 1);
        }
        else
        {
            PacketRecord packet = instance.GetMenuData() as PacketRecord;
            if(packet != null)
            {
                ResourceTextWriter.AppendMenuItems(stringBuilder, packet.GetPayload(), 1);
            }
        }
        stringBuilder.AppendLine(StringTable.GetResourceString(2071041532));
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Writes a standard menu tree, recursing into popups with depth + 1 so each level adds four
    /// more spaces of indent.
    /// </summary>
    private static void AppendMenuItems(StringBuilder stringBuilder, MenuItemList items, int depth)
    {
        string indent = new string(' ', depth * 4);
        foreach(Header item in items)
        {
            MenuPopupNode popup = item as MenuPopupNode;
            if(popup != null)
            {
                // A popup line holds the escaped text closed by a literal quote, then flags only
                // when nonzero, followed by its nested items inside their own begin and end
                // markers at the popup's indent.
                stringBuilder.Append(indent).Append(StringTable.GetResourceString(2071049446)).Append(StringPage.EscapeString(item.GetText() ?? string.Empty)).Append('"');
                if((uint)item.GetFlags() != 0x00)
                {
                    stringBuilder.Append(StringTable.GetResourceString(2071037266)).Append(ResourceTextWriter.FormatFlags((uint)item.GetFlags(), new Type[]{typeof(NativeStructs.MenuFlags)}));
                }
                stringBuilder.AppendLine();
                stringBuilder.Append(indent).AppendLine(StringTable.GetResourceString(2071041477));
                ResourceTextWriter.AppendMenuItems(stringBuilder, popup.GetBody(), depth + 1);
                stringBuilder.Append(indent).AppendLine(StringTable.GetResourceString(2071041532));
            }
            else
            {
                MenuItemEntry entry = item as MenuItemEntry;
                // Separators print a fixed line with no text or id.
                if(entry != null && entry.IsSeparator())
                {
                    stringBuilder.Append(indent).AppendLine(StringTable.GetResourceString(2071049236));
                }
                else
                {
                    stringBuilder.Append(indent).Append(StringTable.GetResourceString(2071049229)).Append(StringPage.EscapeString(item.GetText() ?? string.Empty)).Append(StringTable.GetResourceString(2071049278));
                    // Items that are not MenuItemEntry have no id and print 0.
                    int menuId;
                    if(entry != null)
                    {
                        menuId = entry.GetMenuId();
                    }
                    else
                    {
                        menuId = 0;
                    }
                    stringBuilder.Append(menuId);
                    uint flags = (uint)item.GetFlags();
                    if(flags != 0x00)
                    {
                        stringBuilder.Append(StringTable.GetResourceString(2071037266)).Append(ResourceTextWriter.FormatFlags(flags, new Type[]{typeof(NativeStructs.MenuFlags)}));
                    }
                    stringBuilder.AppendLine();
                }
            }
        }
    }

    /// <summary>
    /// Writes the extended menu tree; popup lines carry id, type, state and the popup's version,
    /// and their children come from GetPayload.
    /// </summary>
    private static void AppendMenuItems(StringBuilder stringBuilder, MenuItemList2 items, int depth)
    {
        string indent = new string(' ', depth * 4);
        foreach(MenuItemResource item in items)
        {
            VersionedRecord popup = item as VersionedRecord;
            if(popup != null)
            {
                stringBuilder.Append(indent).AppendFormat(CultureInfo.InvariantCulture, StringTable.GetResourceString(2071049248), StringPage.EscapeString(item.GetItemText() ?? string.Empty), item.GetItemId(), item.GetItemType(), item.GetItemState(), popup.GetVersion());
                stringBuilder.AppendLine();
                stringBuilder.Append(indent).AppendLine(StringTable.GetResourceString(2071041477));
                ResourceTextWriter.AppendMenuItems(stringBuilder, popup.GetPayload(), depth + 1);
                stringBuilder.Append(indent).AppendLine(StringTable.GetResourceString(2071041532));
            }
            else
            {
                MenuItemNode node = item as MenuItemNode;
                // IsSeparatorOrEnd nodes print the same separator line as the standard form.
                if(node != null && node.IsSeparatorOrEnd())
                {
                    stringBuilder.Append(indent).AppendLine(StringTable.GetResourceString(2071049236));
                }
                else
                {
                    // Plain items carry text, id, type and state, formatted with the invariant
                    // culture.
                    stringBuilder.Append(indent).AppendFormat(CultureInfo.InvariantCulture, StringTable.GetResourceString(2071049294), StringPage.EscapeString(item.GetItemText() ?? string.Empty), item.GetItemId(), item.GetItemType(), item.GetItemState());
                    stringBuilder.AppendLine();
                }
            }
        }
    }

    private static string DescribeAccelerators(AcceleratorTable instance)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(ResourceTextWriter.FormatName(instance.GetResourceName())).AppendLine(StringTable.GetResourceString(2071049322));
        stringBuilder.AppendLine(StringTable.GetResourceString(2071041477));
        string keyName;
        string flagsText;
        string keyText;
        foreach(AcceleratorEntry entry in instance.GetEntries())
        {
            keyName = entry.GetKeyName() ?? string.Empty;
            // A one-character key name is escaped and quoted as a character key, while longer
            // names are written bare.
            keyText = keyName.Length == 0x01 ? StringTable.GetResourceString(2071040139) + StringPage.EscapeString(keyName) + StringTable.GetResourceString(2071040139) : keyName;
            // The virtual-key field is expanded into AcceleratorVirtualKey names; FormatFlags
            // returns its empty marker for zero.
            flagsText = ResourceTextWriter.FormatFlags((uint)entry.GetVirtualKey(), new Type[]{typeof(NativeStructs.AcceleratorVirtualKey)});
            stringBuilder.Append(StringTable.GetResourceString(2071046964)).Append(keyText).Append(StringTable.GetResourceString(2071037266)).Append(entry.GetCommand().ToString(CultureInfo.InvariantCulture));
            // Comparing with the same empty marker that FormatFlags returns for zero drops the
            // flags column when no bit is set.
            if(flagsText != StringTable.GetResourceString(2071038694))
            {
                stringBuilder.Append(StringTable.GetResourceString(2071037266)).Append(flagsText);
            }
            stringBuilder.AppendLine();
        }
        stringBuilder.AppendLine(StringTable.GetResourceString(2071041532));
        return stringBuilder.ToString();
    }

    private static string DescribeVersion(VersionResource instance)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(ResourceTextWriter.FormatName(instance.GetResourceName())).AppendLine(StringTable.GetResourceString(2071049606));
        // Fixed file info is optional; without it only the block body is written.
        VersionInfoBlock fixedInfo = instance.GetFixedFileInfo();
        if(fixedInfo != null)
        {
            stringBuilder.AppendLine(StringTable.GetResourceString(2071049649) + fixedInfo.FileVersion().Replace('.', ','));
            stringBuilder.AppendLine(StringTable.GetResourceString(2071049644) + fixedInfo.ProductVersion().Replace('.', ','));
            // Mask, OS, type and subtype are printed as numbers with one shared format string;
            // only the file flags are expanded into names.
            stringBuilder.AppendLine(StringTable.GetResourceString(2071049690) + fixedInfo.FileFlagsMask().ToString(StringTable.GetResourceString(2071038718), CultureInfo.InvariantCulture));
            stringBuilder.AppendLine(StringTable.GetResourceString(2071049713) + ResourceTextWriter.FormatFlags(fixedInfo.FileFlags(), new Type[]{typeof(VersionEnums.FileFlags)}));
            stringBuilder.AppendLine(StringTable.GetResourceString(2071049698) + fixedInfo.FileOs().ToString(StringTable.GetResourceString(2071038718), CultureInfo.InvariantCulture));
            stringBuilder.AppendLine(StringTable.GetResourceString(2071049490) + fixedInfo.FileType().ToString(StringTable.GetResourceString(2071038718), CultureInfo.InvariantCulture));
            stringBuilder.AppendLine(StringTable.GetResourceString(2071049484) + fixedInfo.FileSubtype().ToString(StringTable.GetResourceString(2071038718), CultureInfo.InvariantCulture));
        }
        stringBuilder.AppendLine(StringTable.GetResourceString(2071041477));
        // Children are handled by value type: string info writes its tables and key/value pairs,
        // var info writes code-page pairs, and any other child writes nothing.
        foreach(DictionaryEntry child in instance.GetChildren())
        {
            PrimaryEntry stringInfo = child.Value as PrimaryEntry;
            BinaryEntry varInfo;
            if(stringInfo != null)
            {
                stringBuilder.AppendLine(StringTable.GetResourceString(2071049529));
                stringBuilder.AppendLine(StringTable.GetResourceString(2071049562));
                foreach(ConfigurationBlock table in stringInfo.GetTables().Values)
                {
                    stringBuilder.AppendLine(StringTable.GetResourceString(2071049546) + table.GetName() + StringTable.GetResourceString(2071040139));
                    stringBuilder.AppendLine(StringTable.GetResourceString(2071049568));
                    foreach(GroupValue value in table.GetEntries().Values)
                    {
                        // A null value prints as an empty string.
                        stringBuilder.AppendLine(StringTable.GetResourceString(2071049884) + StringPage.EscapeString(value.GetKey()) + StringTable.GetResourceString(2071049910) + StringPage.EscapeString(value.GetValue() ?? string.Empty) + StringTable.GetResourceString(2071040139));
                    }
                    stringBuilder.AppendLine(StringTable.GetResourceString(2071049913));
                }
                stringBuilder.AppendLine(StringTable.GetResourceString(2071049899));
            }
            else
            {
                varInfo = child.Value as BinaryEntry;
                if(varInfo != null)
                {
                    stringBuilder.AppendLine(StringTable.GetResourceString(2071049945));
                    stringBuilder.AppendLine(StringTable.GetResourceString(2071049562));
                    foreach(CodePageTable table in varInfo.GetEntries().Values)
                    {
                        // Each key/value pair of a code-page table gets its own formatted line.
                        foreach(KeyValuePair<ushort, ushort> pair in table.GetCodePages())
                        {
                            stringBuilder.AppendFormat(CultureInfo.InvariantCulture, StringTable.GetResourceString(2071049983), pair.Key, pair.Value);
                            stringBuilder.AppendLine();
                        }
                    }
                    stringBuilder.AppendLine(StringTable.GetResourceString(2071049899));
                }
            }
        }
        stringBuilder.AppendLine(StringTable.GetResourceString(2071041532));
        return stringBuilder.ToString();
    }

    /// <summary>
    /// A null name prints a fixed placeholder, a string name is escaped and quoted, and an ordinal
    /// prints as an invariant number.
    /// </summary>
    private static string FormatName(ResourceId instance)
    {
        if(instance == null)
        {
            return StringTable.GetResourceString(2071049739);
        }
        if(!instance.IsOrdinal())
        {
            return StringTable.GetResourceString(2071040139) + StringPage.EscapeString(instance.GetStringName()) + StringTable.GetResourceString(2071040139);
        }
        return instance.GetOrdinal().ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Works like FormatName but has its own null placeholder, and a null string name is treated as
    /// empty before escaping.
    /// </summary>
    private static string FormatId(ResourceId instance)
    {
        if(instance == null)
        {
            return StringTable.GetResourceString(2071049779);
        }
        if(instance.IsOrdinal())
        {
            return instance.GetOrdinal().ToString(CultureInfo.InvariantCulture);
        }
        return StringTable.GetResourceString(2071040139) + StringPage.EscapeString(instance.GetStringName() ?? string.Empty) + StringTable.GetResourceString(2071040139);
    }

    /// <summary>
    /// Expands value into member names of the given enum types, searched in the given order, and
    /// appends any leftover bits as a prefixed number; zero gives the empty marker string.
    /// </summary>
    private static string FormatFlags(uint value, Type[] types)
    {
        uint m;
        uint matched = 0x00;
        List<string> names = new List<string>();
        foreach(Type curType in types)
        {
            // Enum.GetValues returns each type's values sorted by unsigned magnitude, so smaller
            // values are tried first.
            foreach(object curEnum in Enum.GetValues(curType))
            {
                m = Convert.ToUInt32(curEnum, CultureInfo.InvariantCulture);
                // A member is added when it is nonzero, fully present in value, and adds at least
                // one bit not yet named. For value 0x13 and members 1, 2, 3 and 0x10, the names
                // for 1, 2 and 0x10 are added, while 3 is skipped because both its bits are
                // already matched.
                if(m != 0x00 && (value & m) == m && (matched & m) != m)
                {
                    names.Add(Enum.GetName(curType, curEnum));
                    matched |= m;
                }
            }
        }
        // Bits that no member covered are kept; for example, 0x13 with only members 1 and 2 leaves
        // 0x10 to print after the prefix.
        uint rest = value & ~matched;
        if(rest != 0x00)
        {
            names.Add(StringTable.GetResourceString(2071041120) + rest.ToString(StringTable.GetResourceString(2071038718), CultureInfo.InvariantCulture));
        }
        if(names.Count != 0x00)
        {
            // Names are joined with a separator string in the order they were found.
            return string.Join(StringTable.GetResourceString(2071040489), names.ToArray());
        }
        return StringTable.GetResourceString(2071038694);
    }

    /// <summary>
    /// Holds a listed resource's type, name, language and data; the parameterless constructor
    /// leaves the references null and the language 0.
    /// </summary>
    public sealed class ResourceRecord
    {
        private ResourceId _Type;
        private ResourceId _Name;
        private ushort _Language;
        private byte[] _Data;

        public ResourceRecord()
        {
        }

        public ResourceRecord(ResourceId type, ResourceId name, ushort language, byte[] data)
        {
            this._Type = type;
            this._Name = name;
            this._Language = language;
            this._Data = data;
        }

        public ResourceId GetResourceType()
        {
            return this._Type;
        }

        public ResourceId GetResourceName()
        {
            return this._Name;
        }

        public ushort GetLanguageId()
        {
            return this._Language;
        }

        public byte[] GetData()
        {
            // Returns the stored array itself, so changes made through it are seen by every holder
            // of this record.
            return this._Data;
        }
    }

    private sealed partial class ResourceScanner
    {
        /// <summary>
        /// Token list produced once by Tokenize in the constructor.
        /// </summary>
        private readonly List<ResourceTextWriter.ResourceScanner.ScanItem> items;
        private Type[] enumTypes;
        private bool inResource;
        /// <summary>
        /// Set by the three-argument constructor; true when the scanner is used to list resources
        /// rather than build one.
        /// </summary>
        private bool listOnly;
        private bool hasLanguage;
        private ushort language;
        private ushort subLanguage;
        private int position;
        /// <summary>
        /// Per-instance symbol table with the same case-insensitive keys as SymbolValues.
        /// </summary>
        private readonly Dictionary<string, long> symbols = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        private readonly List<ResourceTextWriter.ResourceScanner.ScanOptions> optionStack = new List<ResourceTextWriter.ResourceScanner.ScanOptions>();
        /// <summary>
        /// Names compare case-insensitively, so two names that differ only in case count as one.
        /// </summary>
        private readonly HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private bool allowDefaults = true;
        /// <summary>
        /// Both counters start at 1, not 0.
        /// </summary>
        private ushort nextItemId = 1;
        private ushort nextStringId = 1;

        public ResourceScanner(string name, string typeName) : this(name, typeName, false)
        {
        }

        public ResourceScanner(string name, string typeName, bool listOnly)
        {
            // listOnly is stored before Preprocess and Tokenize run, so both already see the mode.
            this.listOnly = listOnly;
            string text = this.Preprocess(name ?? string.Empty, typeName);
            this.items = this.Tokenize(text);
        }

        /// <summary>
        /// Three flags that all start false.
        /// </summary>
        internal sealed class ScanOptions
        {
            public bool IsStyled;
            public bool IsFixed;
            public bool IsLoaded;

            public ScanOptions()
            {
            }
        }

        /// <summary>
        /// Holds its parent scanner, a token list, an indent level and whether it describes a
        /// popup; only the indent is not readonly.
        /// </summary>
        internal sealed class ScanState
        {
            private readonly ResourceTextWriter.ResourceScanner parent;
            private readonly List<ResourceTextWriter.ResourceScanner.ScanItem> list;
            private readonly bool isPopup;
            private int indent;

            public ScanState(ResourceTextWriter.ResourceScanner parent, List<ResourceTextWriter.ResourceScanner.ScanItem> list, int indent, bool isPopup)
            {
                this.parent = parent;
                this.list = list;
                this.indent = indent;
                this.isPopup = isPopup;
            }
        }

        /// <summary>
        /// One token: its kind, its text and a numeric value.
        /// </summary>
        internal struct ScanItem
        {
            public ResourceTextWriter.ResourceScanner.ScanItemKind ItemKind;
            public string Text;
            public long Value;
        }
    }
}
