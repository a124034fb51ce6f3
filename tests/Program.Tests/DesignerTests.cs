/*
 * Tests the form designer on a binary form stream built in memory. The stream is stored as an
 * RT_RCDATA entry, opened in DesignerForm, edited through simulated mouse events and the property
 * grid, and the saved bytes are parsed back with DelphiFormReader. Reflection reaches the
 * protected mouse handlers on Control and the designer's private surface and propertyGrid fields.
 * Property names come from the program's string table by id, so the same ids serve both to build
 * the stream and to read the attributes back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

public class DesignerTests
{
    /// <summary>
    /// String-table ids for the four position and size property names. Key turns each one into its
    /// text.
    /// </summary>
    private const int Left = 2071051792, Top = 2071051803, Width = 2071051789, Height = 2071051825;

    private static string Key(int id)
    {
        // Finds the StringTable type in the designer's assembly and calls its static Get with the
        // id by reflection.
        return (string)typeof(DesignerForm).Assembly.GetType("StringTable").GetMethod("Get").Invoke(null, new object[] { id });
    }

    private static void Name(List<byte> dfm, string name)
    {
        // A name is written as one length byte followed by its ASCII characters. For example,
        // "Form1" becomes 5 and then five bytes.
        dfm.Add((byte)name.Length);
        dfm.AddRange(Encoding.ASCII.GetBytes(name));
    }

    private static void Int16Property(List<byte> dfm, int name, short value)
    {
        Name(dfm, Key(name));
        // A property is its name, then a one-byte value tag, then two bytes for the short in the
        // machine's byte order.
        dfm.Add((byte)ValueTag.Int16);
        dfm.AddRange(BitConverter.GetBytes(value));
    }

    /// <summary>
    /// A 300 x 200 form holding one 75 x 25 button at (16, 24).
    /// </summary>
    private static byte[] FormWithButton()
    {
        // The TPF0 signature comes first, then the class name and the object name of the root.
        List<byte> dfm = new List<byte>(Encoding.ASCII.GetBytes("TPF0"));
        Name(dfm, "TForm1");
        Name(dfm, "Form1");
        Int16Property(dfm, Width, 300);
        Int16Property(dfm, Height, 200);
        // A zero byte ends the root's property list. The button object that follows is the root's
        // first child.
        dfm.Add(0);
        Name(dfm, "TButton");
        Name(dfm, "Button1");
        Int16Property(dfm, Left, 16);
        Int16Property(dfm, Top, 24);
        Int16Property(dfm, Width, 75);
        Int16Property(dfm, Height, 25);
        // These three zeros end, in order, the button's property list, the button's child list and
        // the root's child list.
        dfm.Add(0);
        dfm.Add(0);
        dfm.Add(0);
        return dfm.ToArray();
    }

    private static void Mouse(Control control, string method, int x, int y)
    {
        // Calls the protected OnMouseDown, OnMouseMove or OnMouseUp directly with a left-button
        // event. The coordinates are surface pixels.
        typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
    }

    [Fact]
    public void DraggingAComponentMovesItByWholeGridStepsInTheSavedForm()
    {
        ResourceDocument document = ResourceDocument.CreateEmpty();
        ResourceEntry5 entry = document.AddEntry(new ResourceId(Win32Resources.ResourceTypes.RT_RCDATA), new ResourceId("TFORM1"), 0, FormWithButton());
        using (DesignerForm designer = new DesignerForm())
        {
            designer.Open(entry);
            // The designer's private surface field. Its mouse handlers receive the simulated drag.
            Control surface = (Control)typeof(DesignerForm).GetField("surface", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(designer);

            // The preview sits 12 px inside the surface under a 22 px title bar, so the button's
            // top-left corner is at (28, 58) on the surface.
            Mouse(surface, "OnMouseDown", 33, 63);
            // The press at (33, 63) is 5 px inside the button's corner at (28, 58). The move goes
            // 20 px right and 10 px down.
            Mouse(surface, "OnMouseMove", 53, 73);
            Mouse(surface, "OnMouseUp", 53, 73);

            // 20 and 10 px round to the 8 px grid: 16 and 8.
            ConfigNode button = DelphiFormReader.ParseFormObject(designer.GetModifiedData()).Children[0];
            // Left starts at 16 and moves by 16, giving 32. Top starts at 24 and moves by 8,
            // giving 32.
            Assert.Equal(32, button.GetIntAttribute(Key(Left), 0));
            Assert.Equal(32, button.GetIntAttribute(Key(Top), 0));
            // Width is still 75, so the drag moved the button without resizing it.
            Assert.Equal(75, button.GetIntAttribute(Key(Width), 0));
            Assert.True(designer.IsModified);
        }
    }

    [Fact]
    public void AValueTypedInThePropertyGridIsWrittenToTheForm()
    {
        ResourceDocument document = ResourceDocument.CreateEmpty();
        ResourceEntry5 entry = document.AddEntry(new ResourceId(Win32Resources.ResourceTypes.RT_RCDATA), new ResourceId("TFORM1"), 0, FormWithButton());
        using (DesignerForm designer = new DesignerForm())
        {
            designer.Open(entry);
            Control surface = (Control)typeof(DesignerForm).GetField("surface", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(designer);
            // The designer's private property grid. It shows whatever component was last selected
            // on the surface.
            PropertyGrid grid = (PropertyGrid)typeof(DesignerForm).GetField("propertyGrid", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(designer);
            Mouse(surface, "OnMouseDown", 33, 63);
            // A press and release in the same place selects the button without moving it, so the
            // grid now shows the button.
            Mouse(surface, "OnMouseUp", 33, 63);
            object button = grid.SelectedObject;
            // Looks up the grid property by the same name string the form stream uses for width.
            PropertyDescriptor width = TypeDescriptor.GetProperties(button)[Key(Width)];

            // 300 needs two bytes, so the value is stored as a 16-bit integer.
            width.SetValue(button, "300");

            // Text that is not a number is rejected with an ArgumentException. The 300 set before
            // it stays, as the saved value shows.
            Assert.Throws<ArgumentException>(() => width.SetValue(button, "wide"));
            ConfigNode saved = DelphiFormReader.ParseFormObject(designer.GetModifiedData()).Children[0];
            Assert.Equal(300, saved.GetIntAttribute(Key(Width), 0));
            // Checks the stored value tag as well as the number read back.
            Assert.Equal(ValueTag.Int16, saved.FindAttribute(Key(Width)).Value.Kind);
        }
    }

    [Fact]
    public void ADragSmallerThanHalfAGridStepChangesNothing()
    {
        ResourceDocument document = ResourceDocument.CreateEmpty();
        byte[] data = FormWithButton();
        ResourceEntry5 entry = document.AddEntry(new ResourceId(Win32Resources.ResourceTypes.RT_RCDATA), new ResourceId("TFORM1"), 0, data);
        using (DesignerForm designer = new DesignerForm())
        {
            designer.Open(entry);
            Control surface = (Control)typeof(DesignerForm).GetField("surface", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(designer);

            Mouse(surface, "OnMouseDown", 33, 63);
            // The move is 3 px right and 2 px down. Both are under 4 px, half of the 8 px grid
            // step, so both round to no movement.
            Mouse(surface, "OnMouseMove", 36, 65);
            Mouse(surface, "OnMouseUp", 36, 65);

            Assert.False(designer.IsModified);
            // With nothing changed, GetModifiedData returns bytes equal to the original stream.
            Assert.Equal(data, designer.GetModifiedData());
        }
    }
}
