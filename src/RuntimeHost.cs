using System;
using System.Collections.Generic;

/// <summary>
/// Says which resource types have a script form: the invoker calls the named member on the type
/// and looks its result up in the set of script types.
/// </summary>
public sealed class RuntimeHost
{
    private static readonly RuntimeHost invoker = new RuntimeHost();
    private static readonly HashSet<string> scriptTypes = new HashSet<string>
    {
        Win32Resources.ResourceTypes.RT_DIALOG.ToString(),
        Win32Resources.ResourceTypes.RT_MENU.ToString(),
        Win32Resources.ResourceTypes.RT_STRING.ToString(),
        Win32Resources.ResourceTypes.RT_ACCELERATOR.ToString(),
        Win32Resources.ResourceTypes.RT_VERSION.ToString(),
        Win32Resources.ResourceTypes.RT_MESSAGETABLE.ToString()
    };

    private RuntimeHost()
    {
    }

    public static RuntimeHost GetInvoker()
    {
        return RuntimeHost.invoker;
    }

    public static object GetHandle()
    {
        return RuntimeHost.scriptTypes;
    }

    public object Invoke(object handle, string member, object[] args)
    {
        object value = args[0].GetType().GetMethod(member, Type.EmptyTypes).Invoke(args[0], null);
        return ((HashSet<string>)handle).Contains(value as string);
    }
}
