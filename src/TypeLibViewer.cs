/*
 * Shows the bytes of a type library as a tree. When bytes are loaded, they are written to a
 * uniquely named temporary file, because LoadTypeLibEx takes a path, and loaded without
 * registration. The library is then walked into nodes: library name and doc string, then one node
 * per type info with its GUID, the types it implements, its functions and its variables. Every COM
 * object and native descriptor is released in a finally block, and the temporary file is deleted
 * afterwards. A failure at any step shows a message in the label and disables the tree. Both the
 * toolbar button and the host key search the tree with one shared FormatOptions.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// Shows the contents of a type library as a tree.
/// </summary>
public sealed class TypeLibViewer : BinaryDocumentView
{
    /// <summary>
    /// Keeps the loaded bytes so that ReadOriginalBytes returns them unchanged; the tree is only a
    /// view of them.
    /// </summary>
    private byte[] contents;

    /// <summary>
    /// Returns an HRESULT, where a negative value means failure; the library comes back through
    /// pptlib.
    /// </summary>
    [DllImport("oleaut32.dll", EntryPoint = "LoadTypeLibEx", CharSet = CharSet.Unicode)]
    static private extern int LoadTypeLibEx(
          string szFile,
          int regKind,
          out System.Runtime.InteropServices.ComTypes.ITypeLib pptlib);

    private TreeView treeView1 = new TreeView();
    private Label label1 = new Label();
    /// <summary>
    /// Shared by FindClicked and ProcessHostKey, so both find paths use the same options object.
    /// </summary>
    private FormatOptions findOptions = new FormatOptions();

    public TypeLibViewer()
    {
        this.treeView1.Dock = DockStyle.Fill;
        this.treeView1.HideSelection = false;
        this.label1.Dock = DockStyle.Top;
        this.label1.AutoSize = true;
        this.label1.Visible = false;
        this.label1.ForeColor = System.Drawing.Color.DarkRed;
        this.label1.Padding = new Padding(6);
        this.Controls.Add(this.treeView1);
        this.Controls.Add(this.label1);
    }

    public override void Save(ToolStripBar toolStrip)
    {
        // Adds a Find button to the given tool strip that calls FindClicked.
        toolStrip.AddButton(LocalizedStrings.tlbFind(), IconCache.GetWarningIcon(), new EventHandler(this.FindClicked), LocalizedStrings.tlbFindTooltip());
    }

    public override bool ProcessHostKey(Control c, IWin32Window owner, bool shiftPressed)
    {
        // Returning false when focus is outside the tree leaves the key for other handlers.
        if (!TextFinder.IsControlWithin(this.treeView1, c))
        {
            return false;
        }
        TextFinder.FindInTree(owner, this.treeView1, findOptions, shiftPressed);
        return true;
    }

    protected override void OnBytesLoaded(byte[] data)
    {
        // Null becomes an empty array, which ParseBytes rejects with its size message.
        this.contents = data ?? new byte[0];
        this.treeView1.Nodes.Clear();
        string error;
        TreeNode typeLibraryTree = ParseBytes(this.contents, out error);
        if (typeLibraryTree == null)
        {
            // ParseBytes sets error on each failure path; the generic message covers the case
            // where an exception message is null.
            this.label1.Text = error ?? LocalizedStrings.tlbParseError();
            this.label1.Visible = true;
            this.treeView1.Enabled = false;
            return;
        }
        this.label1.Visible = false;
        this.treeView1.Enabled = true;
        this.treeView1.Nodes.Add(typeLibraryTree);
        // Only the root is expanded, so its type nodes show while their members stay collapsed.
        typeLibraryTree.Expand();
    }

    protected override byte[] ReadOriginalBytes()
    {
        return this.contents ?? new byte[0];
    }

    private static TreeNode ParseBytes(byte[] rawData, out string error)
    {
        error = null;
        // Data shorter than 8 bytes is rejected before anything is written to disk.
        if (rawData.Length < 8)
        {
            error = LocalizedStrings.tlbParseSize();
            return null;
        }
        string tempDirectory = Path.Combine(Path.GetTempPath(), "DORDALIA");
        Directory.CreateDirectory(tempDirectory);
        // The GUID in "N" format gives 32 hex digits, so each call gets its own file name.
        string tempFile = Path.Combine(tempDirectory, "dordalia_tp_" + Guid.NewGuid().ToString("N") + ".tlb");
        System.Runtime.InteropServices.ComTypes.ITypeLib typeLib = null;
        try
        {
            File.WriteAllBytes(tempFile, rawData);
            int hr = LoadTypeLibEx(tempFile, 2 /* REGKIND_NONE */, out typeLib);
            // A failure shows the HRESULT as eight uppercase hex digits through the localized
            // format string.
            if (hr < 0 || typeLib == null)
            {
                error = string.Format(LocalizedStrings.tlbParseHRESULT(), hr.ToString("X8",
                    System.Globalization.CultureInfo.InvariantCulture));
                return null;
            }
            return DescribeTypeLibrary(typeLib);
        }
        catch (Exception ex)
        {
            error = ex.Message;
            return null;
        }
        finally
        {
            // The library is released before the delete attempt, so the loaded library does not
            // still hold the file when it is deleted.
            if (typeLib != null)
            {
                Marshal.ReleaseComObject(typeLib);
            }
            // Only IOException is swallowed here; the tree or error result stands even if the file
            // stays behind.
            try
            {
                File.Delete(tempFile);
            }
            catch (IOException)
            {
            }
        }
    }

    private static TreeNode DescribeTypeLibrary(System.Runtime.InteropServices.ComTypes.ITypeLib typeLib)
    {
        // Index -1 asks for the library's own name and doc string.
        typeLib.GetDocumentation(-1, out string libName, out string libDoc, out _, out _);
        // A library without a name gets a localized placeholder node text.
        TreeNode root = new TreeNode(string.IsNullOrEmpty(libName) ? LocalizedStrings.tlbNodeLibrary() : libName);
        if (!string.IsNullOrEmpty(libDoc))
        {
            root.Nodes.Add(new TreeNode(libDoc));
        }
        int count = typeLib.GetTypeInfoCount();
        for (int i = 0; i < count; i++)
        {
            // The kind is read before the type info, so that KindName can label the node.
            typeLib.GetTypeInfoType(i, out System.Runtime.InteropServices.ComTypes.TYPEKIND kind);
            System.Runtime.InteropServices.ComTypes.ITypeInfo typeInfo = null;
            try
            {
                typeLib.GetTypeInfo(i, out typeInfo);
                typeLib.GetDocumentation(i, out string name, out string doc, out _, out _);
                // Each type info is released in the finally block right after its node is built,
                // so none outlive this loop.
                root.Nodes.Add(DescribeTypeInfo(typeInfo, kind, name));
            }
            finally
            {
                if (typeInfo != null)
                {
                    Marshal.ReleaseComObject(typeInfo);
                }
            }
        }
        return root;
    }

    private static TreeNode DescribeTypeInfo(System.Runtime.InteropServices.ComTypes.ITypeInfo typeInfo, System.Runtime.InteropServices.ComTypes.TYPEKIND kind, string name)
    {
        // The node text is the kind name and the type name, for example an interface node shows
        // the interface label followed by its name.
        TreeNode node = new TreeNode(KindName(kind) + " " + (string.IsNullOrEmpty(name) ? LocalizedStrings.tlbNodeUnnamed() : name));
        System.Runtime.InteropServices.ComTypes.TYPEATTR typeAttr;
        IntPtr pAttr = IntPtr.Zero;
        try
        {
            typeInfo.GetTypeAttr(out pAttr);
            // The native TYPEATTR is copied into a managed struct; the pointer itself is released
            // in the outer finally.
            typeAttr = (System.Runtime.InteropServices.ComTypes.TYPEATTR)Marshal.PtrToStructure(pAttr, typeof(System.Runtime.InteropServices.ComTypes.TYPEATTR));
            if (typeAttr.guid != Guid.Empty)
            {
                // "B" format writes the GUID in braces, and the result is uppercased, like
                // {XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX}.
                node.Nodes.Add(new TreeNode(typeAttr.guid.ToString("B").ToUpperInvariant()));
            }
            // Each implemented type is resolved through its handle to a type info, which is named
            // with index -1.
            for (int i = 0; i < typeAttr.cImplTypes; i++)
            {
                typeInfo.GetRefTypeOfImplType(i, out int hRefType);
                System.Runtime.InteropServices.ComTypes.ITypeInfo refTypeInfo = null;
                try
                {
                    typeInfo.GetRefTypeInfo(hRefType, out refTypeInfo);
                    refTypeInfo.GetDocumentation(-1, out string refName, out _, out _, out _);
                    node.Nodes.Add(new TreeNode(refName ?? LocalizedStrings.tlbNodeUnknown()));
                }
                finally
                {
                    if (refTypeInfo != null)
                    {
                        Marshal.ReleaseComObject(refTypeInfo);
                    }
                }
            }
            // One child per function; each FUNCDESC pointer is handed back with ReleaseFuncDesc
            // even when describing it throws.
            for (int i = 0; i < typeAttr.cFuncs; i++)
            {
                IntPtr pFuncDesc = IntPtr.Zero;
                try
                {
                    typeInfo.GetFuncDesc(i, out pFuncDesc);
                    System.Runtime.InteropServices.ComTypes.FUNCDESC funcDesc = (System.Runtime.InteropServices.ComTypes.FUNCDESC)Marshal.PtrToStructure(pFuncDesc, typeof(System.Runtime.InteropServices.ComTypes.FUNCDESC));
                    node.Nodes.Add(new TreeNode(DescribeFunction(typeInfo, funcDesc)));
                }
                finally
                {
                    if (pFuncDesc != IntPtr.Zero)
                    {
                        typeInfo.ReleaseFuncDesc(pFuncDesc);
                    }
                }
            }
            // One child per variable or constant; each VARDESC pointer is freed in the same way
            // with ReleaseVarDesc.
            for (int i = 0; i < typeAttr.cVars; i++)
            {
                IntPtr pVarDesc = IntPtr.Zero;
                try
                {
                    typeInfo.GetVarDesc(i, out pVarDesc);
                    System.Runtime.InteropServices.ComTypes.VARDESC varDesc = (System.Runtime.InteropServices.ComTypes.VARDESC)Marshal.PtrToStructure(pVarDesc, typeof(System.Runtime.InteropServices.ComTypes.VARDESC));
                    node.Nodes.Add(new TreeNode(DescribeVariable(typeInfo, varDesc)));
                }
                finally
                {
                    if (pVarDesc != IntPtr.Zero)
                    {
                        typeInfo.ReleaseVarDesc(pVarDesc);
                    }
                }
            }
        }
        finally
        {
            if (pAttr != IntPtr.Zero)
            {
                // Releasing the TYPEATTR last keeps it valid for all three loops above.
                typeInfo.ReleaseTypeAttr(pAttr);
            }
        }
        return node;
    }

    private static string DescribeFunction(System.Runtime.InteropServices.ComTypes.ITypeInfo typeInfo, System.Runtime.InteropServices.ComTypes.FUNCDESC funcDesc)
    {
        // Slot 0 receives the function name and the rest receive parameter names, so cParams 2
        // needs 3 slots; at least one slot is always allocated.
        string[] names = new string[Math.Max(1, funcDesc.cParams + 1)];
        int fetched;
        try
        {
            typeInfo.GetNames(funcDesc.memid, names, names.Length, out fetched);
        }
        catch (COMException)
        {
            // If GetNames fails, fetched is 0, which gives the unknown-function name and an empty
            // parameter list.
            fetched = 0;
        }
        string name = fetched > 0 && !string.IsNullOrEmpty(names[0]) ? names[0] : LocalizedStrings.tlbNodeUnknownFunction();
        string argList = string.Empty;
        // Starts at 1 because names[0] is the function's own name.
        for (int i = 1; i < fetched; i++)
        {
            if (argList.Length > 0)
            {
                argList += LocalizedStrings.tlbParamSeparator();
            }
            argList += names[i];
        }
        // The result reads as return type, name, then the parameter names joined by the localized
        // separator inside the localized brackets.
        return DescribeType(funcDesc.elemdescFunc.tdesc) + " " + name + LocalizedStrings.tlbParamOpen() + argList + LocalizedStrings.tlbParamClose();
    }

    private static string DescribeVariable(System.Runtime.InteropServices.ComTypes.ITypeInfo typeInfo, System.Runtime.InteropServices.ComTypes.VARDESC varDesc)
    {
        string name;
        string memberName;
        try
        {
            // GetDocumentation by memid gives the member's name; a failure or a null name falls
            // back to the unknown-variable text.
            typeInfo.GetDocumentation(varDesc.memid, out memberName, out _, out _, out _);
        }
        catch (COMException)
        {
            memberName = LocalizedStrings.tlbNodeUnknownVariable();
        }
        name = memberName ?? LocalizedStrings.tlbNodeUnknownVariable();
        // Only constants carry a value pointer; it is read as a native VARIANT and added after the
        // arrow text.
        if (varDesc.varkind == System.Runtime.InteropServices.ComTypes.VARKIND.VAR_CONST && varDesc.desc.lpvarValue != IntPtr.Zero)
        {
            try
            {
                object value = Marshal.GetObjectForNativeVariant(varDesc.desc.lpvarValue);
                name += LocalizedStrings.tlbArrow() + Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                // The constant's value is only shown for information.
            }
        }
        return name;
    }

    private static string DescribeType(System.Runtime.InteropServices.ComTypes.TYPEDESC td)
    {
        // Maps an automation type code to a localized type name; pointers are described by
        // recursing into the type they point to.
        switch ((System.Runtime.InteropServices.VarEnum)td.vt)
        {
            case System.Runtime.InteropServices.VarEnum.VT_VOID: return LocalizedStrings.tlbTypeVoid();
            case System.Runtime.InteropServices.VarEnum.VT_BOOL: return LocalizedStrings.tlbTypeBool();
            case System.Runtime.InteropServices.VarEnum.VT_I1: return LocalizedStrings.tlbTypeChar();
            case System.Runtime.InteropServices.VarEnum.VT_UI1: return LocalizedStrings.tlbTypeUChar();
            case System.Runtime.InteropServices.VarEnum.VT_I2: return LocalizedStrings.tlbTypeShort();
            case System.Runtime.InteropServices.VarEnum.VT_UI2: return LocalizedStrings.tlbTypeUShort();
            case System.Runtime.InteropServices.VarEnum.VT_I4: return LocalizedStrings.tlbTypeInt();
            case System.Runtime.InteropServices.VarEnum.VT_UI4: return LocalizedStrings.tlbTypeUInt();
            case System.Runtime.InteropServices.VarEnum.VT_I8: return LocalizedStrings.tlbTypeInt64();
            case System.Runtime.InteropServices.VarEnum.VT_UI8: return LocalizedStrings.tlbTypeUInt64();
            case System.Runtime.InteropServices.VarEnum.VT_R4: return LocalizedStrings.tlbTypeFloat();
            case System.Runtime.InteropServices.VarEnum.VT_R8: return LocalizedStrings.tlbTypeDouble();
            case System.Runtime.InteropServices.VarEnum.VT_BSTR: return LocalizedStrings.tlbTypeBstr();
            case System.Runtime.InteropServices.VarEnum.VT_LPSTR: return LocalizedStrings.tlbTypeLPStr();
            case System.Runtime.InteropServices.VarEnum.VT_LPWSTR: return LocalizedStrings.tlbTypeLPWStr();
            case System.Runtime.InteropServices.VarEnum.VT_HRESULT: return LocalizedStrings.tlbTypeHResult();
            case System.Runtime.InteropServices.VarEnum.VT_UNKNOWN: return LocalizedStrings.tlbTypeIUnknown();
            case System.Runtime.InteropServices.VarEnum.VT_DISPATCH: return LocalizedStrings.tlbTypeIDispatch();
            case System.Runtime.InteropServices.VarEnum.VT_VARIANT: return LocalizedStrings.tlbTypeVariant();
            case System.Runtime.InteropServices.VarEnum.VT_DATE: return LocalizedStrings.tlbTypeDate();
            case System.Runtime.InteropServices.VarEnum.VT_PTR:
                if (td.lpValue != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.ComTypes.TYPEDESC inner = (System.Runtime.InteropServices.ComTypes.TYPEDESC)Marshal.PtrToStructure(td.lpValue, typeof(System.Runtime.InteropServices.ComTypes.TYPEDESC));
                    // Each pointer level adds one suffix, so a pointer to a pointer to a 4-byte
                    // integer gives the int name followed by two suffixes.
                    return DescribeType(inner) + LocalizedStrings.tlbPointerSuffix();
                }
                return LocalizedStrings.tlbTypePointer();
            case System.Runtime.InteropServices.VarEnum.VT_USERDEFINED: return LocalizedStrings.tlbTypeUserDefined();
            // Unlisted codes show the localized prefix followed by the numeric vt value.
            default: return LocalizedStrings.tlbTypeVt() + td.vt.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    private static string KindName(System.Runtime.InteropServices.ComTypes.TYPEKIND kind)
    {
        switch (kind)
        {
            case System.Runtime.InteropServices.ComTypes.TYPEKIND.TKIND_ENUM: return LocalizedStrings.tlbKindEnum();
            case System.Runtime.InteropServices.ComTypes.TYPEKIND.TKIND_RECORD: return LocalizedStrings.tlbKindRecord();
            case System.Runtime.InteropServices.ComTypes.TYPEKIND.TKIND_MODULE: return LocalizedStrings.tlbKindModule();
            case System.Runtime.InteropServices.ComTypes.TYPEKIND.TKIND_INTERFACE: return LocalizedStrings.tlbKindInterface();
            case System.Runtime.InteropServices.ComTypes.TYPEKIND.TKIND_DISPATCH: return LocalizedStrings.tlbKindDispatch();
            case System.Runtime.InteropServices.ComTypes.TYPEKIND.TKIND_COCLASS: return LocalizedStrings.tlbKindCoClass();
            case System.Runtime.InteropServices.ComTypes.TYPEKIND.TKIND_ALIAS: return LocalizedStrings.tlbKindAlias();
            case System.Runtime.InteropServices.ComTypes.TYPEKIND.TKIND_UNION: return LocalizedStrings.tlbKindUnion();
            // Kinds without a localized name fall back to the enum member's name.
            default: return kind.ToString();
        }
    }

    private void FindClicked(object sender, EventArgs e)
    {
        // The form holding this view is passed as owner of any window the search opens.
        TextFinder.FindInTree(this.FindForm(), this.treeView1, findOptions, false);
    }
}
