/*
 * Shows a dialog template as a live modal window so that its layout can be checked. Show builds a
 * separate resource from the dialog's bytes, clears its menu and class, and rewrites its style
 * bits. It replaces each control whose class name is not registered with one whose text names the
 * missing class, and collects those names as it goes. The patched bytes go to
 * DialogBoxIndirectParam in an unmanaged buffer, and DefWindowProc ends the dialog on command ids
 * 1 and 2 or on close. Show returns the collected message, or null when every named class was
 * found.
 */
using System;
using System.Runtime.InteropServices;
using Resource_Cracker.Editors.Dialog;

namespace Resource_Cracker.Editors
{
    public static class DialogTester
    {
        /// <summary>
        /// Sequential layout keeps the fields in the order the native structure expects. Size must
        /// be set to Marshal.SizeOf before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CommonControlsInit
        {
            public Int32 Size;
            public UInt32 ControlClasses;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WindowClassInfo
        {
            public Int32 Size;
            public UInt32 ClassStyle;
            public IntPtr WndProc;
            public Int32 ClassExtra;
            public Int32 WindowExtra;
            public IntPtr Instance;
            public IntPtr Icon;
            public IntPtr Cursor;
            public IntPtr Background;
            public IntPtr MenuName;
            public IntPtr ClassName;
            public IntPtr IconSmall;
        }

        /// <summary>
        /// Matches the native dialog procedure signature, so DefWindowProc can be passed to
        /// DialogBoxIndirectParam.
        /// </summary>
        private delegate IntPtr WindowProc(IntPtr m1, UInt32 m2, IntPtr m3, IntPtr m4);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr DialogBoxIndirectParam(
            IntPtr inst, IntPtr hPtr, IntPtr hwnd, WindowProc proc, IntPtr lpram);

        [DllImport("user32.dll")]
        private static extern bool EndDialog(IntPtr hdwnd, IntPtr ret);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool GetClassInfoEx(IntPtr m1, string m2, ref WindowClassInfo wc);

        [DllImport("comctl32.dll")]
        private static extern bool InitCommonControlsEx(ref CommonControlsInit icc);

        /// <summary>
        /// Kept in a static field so the delegate handed to native code stays reachable for as long
        /// as the dialog runs.
        /// </summary>
        private static readonly WindowProc MyProc = DefWindowProc;

        public static string Show(System.Windows.Forms.IWin32Window owner, DialogTemplate2 dialog)
        {
            // Size must hold the structure's own byte size for the native call to accept it.
            var icc = new CommonControlsInit
            {
                Size = Marshal.SizeOf(typeof(CommonControlsInit)),
                ControlClasses = 0x0000FFFF
            };
            InitCommonControlsEx(ref icc);

            // Builds a separate resource object from the dialog's serialized bytes. All the
            // changes below are made to that object.
            var template = (DialogTemplate2)ResourceFactory.CreateResourceFromData(dialog.GetResourceType(), dialog.GetResourceName(), dialog.GetLanguage(), dialog.GetBytes(), null);

            var dlg = template.GetData();
            string result = null;
            dlg.SetMenu(null);
            dlg.SetWindowClass(null);
            // Clears bits 0x40000000 and 0x00000400, then sets the others. For example, a style of
            // 0x40000400 becomes 0 after the mask and 0x90C80800 after the ORs.
            dlg.SetStyle((dlg.GetStyle() & 0xBFFFFBFF) | 0x80000000 | 0x00C00000 | 0x00080000 | 0x10000000 | 0x00000800);

            // A dialog without a caption gets one built from its resource name.
            if (string.IsNullOrEmpty(dlg.GetCaption())) dlg.SetCaption("Template: " + dialog.GetResourceName());

            foreach (DialogItemRecord ctrl in dlg.GetControls())
            {
                // Only controls whose class is given by name are checked. Ordinal classes are left
                // as they are.
                if ((ctrl.Secondary() != null) && !ctrl.Secondary().IsOrdinal())
                {
                    WindowClassInfo wc1 = new WindowClassInfo();
                    // The size field is filled in before the call, as for the common-controls
                    // structure above.
                    wc1.Size = Marshal.SizeOf(typeof(WindowClassInfo));
                    // A false return is taken to mean the class is not registered.
                    if (!GetClassInfoEx(IntPtr.Zero, ctrl.Secondary().GetStringName(), ref wc1))
                    {
                        // Builds one message for all missing classes. With classes A and B
                        // missing, the result is "The class does not exist: A, B".
                        result = result == null ? "The class does not exist: " : result + ", ";
                        result += ctrl.Secondary().GetStringName();

                        // The control keeps its place but gets the message as its text, ordinal
                        // class 0x0082, a fixed style and no creation data, so the dialog can
                        // still be created.
                        ctrl.SetPrimary(new ResourceId("The class does not exist: " + ctrl.Secondary().GetStringName() + "."));
                        ctrl.SetSecondary(new ResourceId(0x0082u));
                        ctrl.SetStyle(0x40000000 | 0x10000000 | 0x00001000 | 0x00000001);
                        ctrl.SetData(null);
                    }
                }
            }

            // Serialized after the changes above, so the window that is shown includes them.
            byte[] templateData = template.GetBytes();

            // The native call reads the template from unmanaged memory. The finally block frees it
            // even when the call fails and the method throws.
            IntPtr ptr = Marshal.AllocHGlobal(templateData.Length);
            try
            {
                Marshal.Copy(templateData, 0, ptr, templateData.Length);
                // Blocks until EndDialog runs. A return of -1 means the dialog could not be
                // created, and SetLastError = true lets GetLastWin32Error report the cause.
                if (DialogBoxIndirectParam(
                    Marshal.GetHINSTANCE(typeof(DialogTester).Module),
                    ptr,
                    owner == null ? IntPtr.Zero : owner.Handle,
                    MyProc,
                    IntPtr.Zero) == new IntPtr(-1))
                {
                    throw new InvalidOperationException("Failed to test dialog. Error code: " + Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            return result;
        }

        private static IntPtr DefWindowProc(IntPtr hDlg, uint uMsg, IntPtr wParam, IntPtr lParam)
        {
            // Returns 1 for the messages it handles and 0 for everything else.
            switch (uMsg)
            {
                case 0x0110: // WM_INITDIALOG
                    return new IntPtr(1);
                case 0x0111: // WM_COMMAND
                    // The command id is the low 16 bits of wParam. For example, wParam 0x00000002
                    // gives id 2 and closes the dialog with result 2.
                    int id = (int)(wParam.ToInt64() & 0xFFFF);
                    if (id == 1 || id == 2)
                    {
                        EndDialog(hDlg, new IntPtr(id));
                        return new IntPtr(1);
                    }
                    break;
                case 0x0010: // WM_CLOSE
                    // Closing the window ends the dialog with result 0.
                    EndDialog(hDlg, IntPtr.Zero);
                    return new IntPtr(1);
            }
            return IntPtr.Zero;
        }
    }
}
