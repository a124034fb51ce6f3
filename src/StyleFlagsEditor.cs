/*
 * Property-grid editor that shows a drop-down list of flags for a uint property and returns the
 * flags chosen in it. The flag table comes from the edited object when it implements
 * IStyleProvider, and otherwise from the base table.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

public sealed class StyleFlagsEditor : UITypeEditor
{
    public StyleFlagsEditor()
    {
    }

    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
        return UITypeEditorEditStyle.DropDown;
    }

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
        IWindowsFormsEditorService windowsFormsEditorService = provider?.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
        // Without the editor service, or with a non-uint value, the value comes back unchanged.
        if (windowsFormsEditorService == null || !(value is uint num))
        {
            return value;
        }

        // With several objects selected the instance is an array, and only the first object picks
        // the flag table.
        IStyleProvider styleProvider = ((context.Instance is object[] array) ? array[0] : context.Instance) as IStyleProvider;
        bool preserve = context.PropertyDescriptor != null && context.PropertyDescriptor.Name == StringTable.epw(2071061070);
        FlagMask[] styleFlags = ((styleProvider == null) ? FlagTables.BaseFlags : styleProvider.GetStyleFlags(preserve));
        using FlagsListControl flagsList = new FlagsListControl(num, styleFlags);
        windowsFormsEditorService.DropDownControl(flagsList);
        // DropDownControl returns when the drop-down closes, so the flags are read before the
        // using block disposes the control.
        return flagsList.GetFlags();
    }
}
