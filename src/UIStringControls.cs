/*
 * Defines menu resource nodes and an editor action. MenuItemNode decides whether an item is a
 * separator or end marker and renders it as one indented line. MenuPopupNode reads its template,
 * then its base header fields, then its child items from unmanaged memory, and it writes them back
 * in the same order. EditorCommandAction forwards execution to the target the editor context
 * supplies.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

public sealed class MenuItemNode : MenuItemResource
{
    public MenuItemNode()
    {
    }

    /// <summary>
    /// A dwType of 2048 always counts as a separator. Otherwise, an item with no menu id and a
    /// bResInfo of 0 or 65535 counts only when it also has no text.
    /// </summary>
    public bool IsSeparatorOrEnd()
    {
        if (ItemTemplate.dwType == 2048u)
        {
            return true;
        }

        if ((ItemTemplate.bResInfo == 65535 || ItemTemplate.bResInfo == 0) && ItemTemplate.dwMenuId == 0u)
        {
            return ItemText == null;
        }

        return false;
    }

    public override string GetDisplayText(int indent)
    {
        StringBuilder output = new StringBuilder();

        if (IsSeparatorOrEnd())
        {
            output.AppendLine(String.Format("{0}-", new String(' ', indent)));
        }
        else
        {
            // '#' characters are removed from the text, and missing text prints as empty quotes.
            output.AppendLine(String.Format("{0}'{1}' (Resource ID: {2})", new String(' ', indent), (ItemText == null ? String.Empty : ItemText.Replace("#", "")), ItemTemplate.dwMenuId));
        }

        return output.ToString();
    }
}

public sealed class MenuPopupNode : Header
{
    private MenuItemList body = new MenuItemList();

    public MenuPopupNode()
    {
    }

    public MenuItemList GetBody()
    {
        return body;
    }

    public void SetBody(MenuItemList value)
    {
        body = value;
    }

    /// <summary>
    /// Every read returns the address just past what it consumed, so the value returned here points
    /// past the popup's last child item.
    /// </summary>
    internal override IntPtr ReadFrom(IntPtr address)
    {
        BinaryHelpers.CheckBounds(address, Marshal.SizeOf(typeof(NativeStructs.MENUITEMTEMPLATE)));
        template = Marshal.PtrToStructure<NativeStructs.MENUITEMTEMPLATE>(address);
        address = new IntPtr(address.ToInt64() + Marshal.SizeOf<NativeStructs.MENUITEMTEMPLATE>(template));
        address = base.ReadFrom(address);
        return body.ReadItems(address);
    }

    internal override void WriteTo(BinaryWriter writer)
    {
        // Only the mtOption field of the template is written before the base header fields and the
        // items.
        writer.Write(template.mtOption);
        base.WriteTo(writer);
        // The item list takes its header setting from this node's ANSI flag before writing.
        body.SetIncludeHeader(IsAnsi());
        body.WriteItems(writer);
    }

    public override string GetLabel(int indent)
    {
        StringBuilder output = new StringBuilder();

        output.AppendLine(String.Format(StringTable.GetString(2071043778), new String(' ', indent), (text == null ? String.Empty : text.Replace("#", ""))));
        output.Append(body.FormatItems(indent));

        return output.ToString();
    }
}

public sealed class EditorCommandAction : TextEditorPlus.Actions.EditAction
{
    public EditorCommandAction()
    {
    }

    public override void Execute(EditorContext context)
    {
        context.GetTarget().Execute();
    }
}
