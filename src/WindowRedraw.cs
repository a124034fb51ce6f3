/*
 * Suspends and resumes painting of WinForms controls through Win32 calls, and adds a reflection
 * setter and a tree-view message helper. SuspendRedraw counts nested suspensions per window handle
 * in a static dictionary and sends message 11 only on the first. The returned RedrawSuspension
 * decrements that count on Dispose. At zero it sends message 11 with wParam 1 and calls
 * RedrawWindow.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

public static class WindowRedraw
{
    [global::System.Runtime.InteropServices.DllImport("user32.dll",
        EntryPoint = "SendMessage")]
    private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

    [global::System.Runtime.InteropServices.DllImport("user32.dll",
        EntryPoint = "RedrawWindow")]
    private static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprcUpdate, IntPtr hrgnUpdate, uint flags);

    private static readonly Dictionary<IntPtr, int> suspendCounts = new Dictionary<IntPtr, int>();

    public static IDisposable SuspendRedraw(Control control)
    {
        // A null, handle-less or hidden control gets a suspension that leaves the counts alone and
        // does nothing on Dispose.
        if (control == null || !control.IsHandleCreated || !control.Visible)
        {
            return new RedrawSuspension(null, IntPtr.Zero);
        }

        IntPtr handle = control.Handle;
        int num;
        // A missing entry leaves num at 0, so the first suspension stores 1 and sends the message.
        suspendCounts.TryGetValue(handle, out num);

        suspendCounts[handle] = num + 1;
        if (num == 0)
        {
            SendMessage(handle, 11, IntPtr.Zero, IntPtr.Zero);
        }

        return new RedrawSuspension(control, handle);
    }

    public static void SetControlFlag(Control control, bool value)
    {
        PropertyInfo property = typeof(Control).GetProperty(StringTable.epw(2071035152),
            BindingFlags.Instance | BindingFlags.NonPublic);
        // If the property does not exist or control is null, nothing happens.
        if ((property != (PropertyInfo)null) && (control != null))
        {
            property.SetValue(control, value, null);
        }
    }

    public static void EnableControlFlag(Control control)
    {
        SetControlFlag(control, true);
    }

    public static void ApplyTreeViewStyle(TreeView treeView)
    {
        // Does nothing until the tree view's handle exists.
        if (treeView.IsHandleCreated)
        {
            SendMessage(treeView.Handle, 4396, new IntPtr(4), new IntPtr(4));
        }
    }

    private sealed class RedrawSuspension : IDisposable
    {
        private Control control;
        private readonly IntPtr handle;
        public RedrawSuspension(Control control, IntPtr handle)
        {
            this.control = control;
            this.handle = handle;
        }

        public void Dispose()
        {
            if (control == null)
            {
                return;
            }

            // Example: two nested suspensions store 2; the first Dispose writes 1, the second
            // removes the entry and resumes painting.
            int num = WindowRedraw.suspendCounts[handle];
            int num2 = num - 1;
            if (num2 > 0)
            {
                WindowRedraw.suspendCounts[handle] = num2;
            }
            else
            {
                WindowRedraw.suspendCounts.Remove(handle);
                if (!control.IsDisposed && control.IsHandleCreated)
                {
                    WindowRedraw.SendMessage(handle, 11, new IntPtr(1), IntPtr.Zero);
                    WindowRedraw.RedrawWindow(handle, IntPtr.Zero, IntPtr.Zero, 1157u);
                }
            }

            // Makes any later Dispose return early instead of decrementing again.
            control = null;
        }
    }
}
