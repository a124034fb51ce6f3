/*
 * Builds dialog templates in two ways: one through the program's own template classes, one written
 * byte by byte in the extended layout. Each template is opened in a ResourceEditorPanel hosted on
 * a shown form and edited through the panel's canvas and property grid. The Field and Call helpers
 * reach private fields and protected or private methods by reflection. After the edits,
 * GetModifiedData is decoded through ResourceFactory and the controls and captions of the result
 * are checked.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// The dialog editor: a dialog resource opened in ResourceEditorPanel is edited on its
/// DocumentCanvas and in its property grid, and the saved bytes are decoded by the program's codec.
/// </summary>
public class DialogEditorTests
{
    private static T Field<T>(object owner, string name)
    {
        // Searches only the instance non-public fields of the owner's runtime type and casts the
        // value to T.
        return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
    }

    private static object Call(object owner, string name, params object[] args)
    {
        // Finds an instance non-public method by name on the owner's runtime type and invokes it
        // with args unchanged.
        return owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, args);
    }

    private static DialogControl Button(short x, short y, short id)
    {
        // Position (x, y), then 50 through SetShort and 14 through WriteSmallField. The tests
        // later read these back through ReadShort as the grid's Width and through ReadSmallField
        // as the size that Shift+Down grows.
        DialogControl control = new DialogControl();
        control.SetX(x);
        control.SetY(y);
        control.SetShort(50);
        control.WriteSmallField(14);
        control.ControlId(id);
        // 0x50010000 is WS_CHILD | WS_VISIBLE | WS_TABSTOP.
        control.SetStyle(0x50010000);
        // Class ordinal 0x80 is the predefined Button class, and the text is OK.
        control.SetSecondary(new ResourceId(0x80u));
        control.SetPrimary(new ResourceId("OK"));
        return control;
    }

    /// <summary>
    /// A DIALOG (WS_POPUP | WS_CAPTION | DS_SETFONT) with two buttons, written by the program.
    /// </summary>
    private static byte[] ClassicDialog()
    {
        DialogTemplate3 dialog = new DialogTemplate3();
        dialog.Style = 0x80C00040;
        dialog.Width = 200;
        dialog.Height = 100;
        dialog.SetCaption("Test");
        dialog.SetFontName("MS Shell Dlg");
        dialog.SetFontSize(8);
        // Buttons at (10, 10) with id 1 and at (40, 60) with id 2. The align and tab-order tests
        // rely on these positions and ids.
        dialog.GetControls().Add(Button(10, 10, 1));
        dialog.GetControls().Add(Button(40, 60, 2));
        // The template is wrapped in DialogTemplate2, which gives the bytes as a resource stores
        // them.
        DialogTemplate2 entry = new DialogTemplate2();
        entry.SetData(dialog);
        return entry.GetBytes();
    }

    /// <summary>
    /// A DIALOGEX with one button, laid out by hand as DLGTEMPLATEEX and DLGITEMTEMPLATEEX.
    /// </summary>
    private static byte[] ExtendedDialog()
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream, Encoding.Unicode);
        // dlgVer 1 followed by signature 0xFFFF marks the extended template.
        writer.Write((ushort)1);
        writer.Write((ushort)0xFFFF);
        // helpID and exStyle are zero.
        writer.Write(0u);
        writer.Write(0u);
        // The style is the classic dialog's bits plus WS_SYSMENU, 0x00080000.
        writer.Write(0x80C80040u);
        // cDlgItems: one control.
        writer.Write((ushort)1);
        // x, y, cx and cy as four 16-bit values: a 180 x 90 dialog at the origin.
        writer.Write(new short[] { 0, 0, 180, 90 }.SelectMany(BitConverter.GetBytes).ToArray());
        // menu and windowClass are each a single zero word, meaning neither is set.
        writer.Write((ushort)0);
        writer.Write((ushort)0);
        // The caption is written as UTF-16 with its terminating zero, because the writer encodes
        // char arrays with Encoding.Unicode.
        writer.Write("Ex\0".ToCharArray());
        // The font block is point size 8, weight 400, italic 0, charset 1, then the typeface. It
        // is present because the style includes DS_SETFONT.
        writer.Write((ushort)8);
        writer.Write((ushort)400);
        writer.Write((byte)0);
        writer.Write((byte)1);
        writer.Write("MS Shell Dlg\0".ToCharArray());
        // Each DLGITEMTEMPLATEEX has to start on a 4-byte boundary. Here the header ends at 68
        // bytes (26 fixed, 4 for menu and class, 6 for the caption, 6 for the font fields, 26 for
        // the face name), so no padding is added.
        while (stream.Length % 4 != 0)
        {
            writer.Write((byte)0);
        }
        // The item's helpID and exStyle, then its style.
        writer.Write(0u);
        writer.Write(0u);
        writer.Write(0x50010000u);
        // The button sits at (7, 7) and is 50 x 14.
        writer.Write(new short[] { 7, 7, 50, 14 }.SelectMany(BitConverter.GetBytes).ToArray());
        // The int overload writes the 4-byte id that DLGITEMTEMPLATEEX uses, where the classic
        // item uses 2 bytes.
        writer.Write(1);
        // 0xFFFF followed by 0x80 gives the Button class by ordinal.
        writer.Write((ushort)0xFFFF);
        writer.Write((ushort)0x80);
        writer.Write("OK\0".ToCharArray());
        // extraCount is zero: no creation data. This ends the template.
        writer.Write((ushort)0);
        return stream.ToArray();
    }

    private static ResourceEditorPanel Open(byte[] data, out ResourceEntry5 entry)
    {
        // Stored as RT_DIALOG 100 with language 1033, the same language that Decode passes.
        entry = ResourceDocument.CreateEmpty().AddEntry(new ResourceId(Win32Resources.ResourceTypes.RT_DIALOG), new ResourceId(100u), 1033, data);
        ResourceEditorPanel panel = new ResourceEditorPanel();
        // The panel is placed on a form, and the form is shown before Open is called.
        Form form = new Form();
        form.Controls.Add(panel);
        form.Show();
        panel.Open(entry);
        return panel;
    }

    private static DialogBase Decode(ResourceEntry5 entry, byte[] data)
    {
        // Decodes the saved bytes through the program's resource factory and takes the dialog out
        // of the DialogTemplate2 wrapper.
        return ((DialogTemplate2)ResourceFactory.CreateResourceFromData(entry.GetTypeId(), entry.GetResourceName(), 1033, data, null)).GetData();
    }

    [Fact]
    public void DragArrowKeyAndAlignMoveControlsInTheSavedTemplate()
    {
        ResourceEditorPanel panel = Open(ClassicDialog(), out ResourceEntry5 entry);
        // _dialogEditor is the canvas on which the panel shows and edits the dialog.
        DocumentCanvas canvas = Field<DocumentCanvas>(panel, "_dialogEditor");
        DialogItemRecord first = canvas.GetDocument().GetControls()[0];

        // A drag of 40 pixels to the right, from the middle of the first button.
        Rectangle bounds = (Rectangle)Call(canvas, "GetItemBounds", first);
        Point start = new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
        Call(canvas, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, start.X, start.Y, 0));
        Call(canvas, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, start.X + 40, start.Y, 0));
        // The drag is 40 pixels to the right. Only X > 10 is checked, since how many dialog units
        // that is depends on the canvas scale.
        Call(canvas, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, start.X + 40, start.Y, 0));
        Assert.Same(first, canvas.GetFocusedItem());
        Assert.True(first.GetX() > 10);
        // A purely horizontal drag leaves Y at 10.
        Assert.Equal(10, first.GetY());

        // Shift+Down grows the selected control, Down moves it, one dialog unit each.
        Call(canvas, "OnKeyDown", new KeyEventArgs(Keys.Down));
        Call(canvas, "OnKeyDown", new KeyEventArgs(Keys.Down | Keys.Shift));
        // Down moved Y from 10 to 11. Shift+Down then raised the size from 14 to 15 and left Y at
        // 11.
        Assert.Equal(11, first.GetY());
        Assert.Equal(15, first.ReadSmallField());

        // With both selected, the focused (last) control is the reference.
        canvas.SelectAll();
        canvas.AlignItems(DocumentCanvas.AlignMode.Left);
        // The focused second button spans Y 60 to 74, so Bottom moves the first button, now 15
        // high, to Y 74 - 15 = 59. Left gives both buttons the reference X of 40.
        canvas.AlignItems(DocumentCanvas.AlignMode.Bottom);

        DialogBase saved = Decode(entry, panel.GetModifiedData());
        Assert.Equal(new short[] { 40, 40 }, saved.GetControls().Select(c => c.GetX()));
        Assert.Equal(new short[] { 59, 60 }, saved.GetControls().Select(c => c.GetY()));
        // These edits left steps on the undo stack.
        Assert.True(panel.CanUndo);
    }

    [Fact]
    public void ControlAndDialogPropertiesSetThroughTheGridAreSaved()
    {
        ResourceEditorPanel panel = Open(ExtendedDialog(), out ResourceEntry5 entry);
        DocumentCanvas canvas = Field<DocumentCanvas>(panel, "_dialogEditor");
        PropertyGrid grid = Field<PropertyGrid>(panel, "_propertyGrid");

        // With no control selected, the grid shows the dialog itself.
        object dialog = grid.SelectedObject;
        TypeDescriptor.GetProperties(dialog)["Caption"].SetValue(dialog, "Changed");

        canvas.SelectItem(canvas.GetDocument().GetControls()[0]);
        object control = grid.SelectedObject;
        PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(control);
        // Width accepts a short value directly.
        properties["Width"].SetValue(control, (short)90);
        properties["Caption"].SetValue(control, "Go");
        // The Style text goes through the property's own converter. 1342242817 is 0x50010001, the
        // button's style plus 1.
        properties["Style"].SetValue(control, properties["Style"].Converter.ConvertFrom("1342242817"));
        Exception error = Record.Exception(() => properties["WindowClass"].SetValue(control, " "));
        // A blank window class is rejected. Invoking through a descriptor may wrap the exception,
        // so the inner exception is checked when there is one.
        Assert.IsType<ArgumentException>(error.InnerException ?? error);

        DialogBase saved = Decode(entry, panel.GetModifiedData());
        Assert.IsType<DialogTemplate>(saved);
        Assert.Equal("Changed", saved.GetCaption());
        DialogItemRecord item = Assert.Single(saved.GetControls());
        Assert.Equal(90, item.ReadShort());
        // The control's text now reads back as Go.
        Assert.Equal("Go", item.Primary().GetStringName());
        Assert.Equal(0x50010001u, item.GetStyle());
        // The id reads back as 1 through ValueConversions.GetIntValue.
        Assert.Equal(1, ValueConversions.GetIntValue(item));
    }

    [Fact]
    public void TabOrderDeleteAndToolboxItemsChangeTheControlList()
    {
        ResourceEditorPanel panel = Open(ClassicDialog(), out ResourceEntry5 entry);
        DocumentCanvas canvas = Field<DocumentCanvas>(panel, "_dialogEditor");
        DialogItemRecord second = canvas.GetDocument().GetControls()[1];

        canvas.SelectItem(second);
        // Moves the selected control one place up the list, which puts the second button first.
        canvas.ReorderSelected(-1);
        Assert.Same(second, canvas.GetDocument().GetControls()[0]);

        // A toolbox item gets the next free id, one past the highest, from 1000 up.
        Assert.Equal(1000, canvas.NextFreeId());
        // StandardItems[5] is built at dialog position (7, 7) with the free id. The saved X
        // checked at the end confirms the position.
        canvas.AddItems(new[] { DialogItemTemplate.StandardItems[5].BuildItem(false, new Point(7, 7), canvas.NextFreeId()) });
        Assert.Equal(1001, canvas.NextFreeId());

        canvas.SelectItem(second);
        // Deletes the second button, which also empties the selection.
        canvas.DeleteSelection();
        Assert.Empty(canvas.GetSelectedItems());

        DialogBase saved = Decode(entry, panel.GetModifiedData());
        // The first button (id 1) and the added item (id 1000) remain, in list order.
        Assert.Equal(new[] { 1, 1000 }, saved.GetControls().Select(ValueConversions.GetIntValue));
        Assert.Equal(7, saved.GetControls()[1].GetX());
    }
}
