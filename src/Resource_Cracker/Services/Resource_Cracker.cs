/*
 * Declares shared contracts for a Windows Forms program: interfaces for byte storage, editor
 * canvases, text scanning, cipher transforms, history and sessions, plus the delegates, enums and
 * small structs they exchange. Only declarations appear here. The one piece that reaches outside
 * managed code is NativeCaretMethods, whose four imports call straight into user32 to manage the
 * text caret.
 */
using System;
using System.Windows.Forms;

public interface ICharByteMap { char ToChar(byte p0); byte ToByte(char p0); }
/// <summary>
/// Offsets and Length are long, so this stream can address data past the int range, unlike
/// IByteSource, which indexes with int; the three Supports methods let callers ask which kinds of
/// edit a stream accepts.
/// </summary>
public interface IByteStream { byte ReadByte(long p0); void WriteByte(long p0, byte p1); void WriteBytes(long p0, byte[] p1); void WriteInt64(long p0, long p1); long Length { get; } void Subscribe(EventHandler p0); void Unsubscribe(EventHandler p0); bool SupportsWriteByte(); bool SupportsInsertBytes(); bool SupportsDeleteBytes(); }
public enum EditorTool { Pencil, Eraser, Line, Rectangle, Ellipse, Fill, Eyedropper, Select, Hotspot }
/// <summary>
/// Because this extends IComparer&lt;T0&gt;, any implementation can be passed wherever a standard
/// comparer is expected; AreEqual is a separate member, and nothing here ties it to Compare
/// returning zero.
/// </summary>
interface IRangeComparer<T0> : System.Collections.Generic.IComparer<T0> { bool AreEqual(T0 p0, T0 p1); void Track(TreeNode2<T0> p0); void Untrack(TreeNode2<T0> p0); void Refresh(TreeNode2<T0> p0); }
public interface IOffsetValidator { bool IsValidOffset(long p0); }

/// <summary>
/// SetLastError = true on each import lets a caller read Marshal.GetLastWin32Error after a call
/// returns false.
/// </summary>
static class NativeCaretMethods
{
    /// <summary>
    /// Win32 takes the owning window handle, then a bitmap handle (IntPtr.Zero gives a solid
    /// caret), then width and height. A newly created caret is hidden, so ShowCaret must follow
    /// before anything is drawn.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "CreateCaret", SetLastError = true)]
    public static extern bool CreateCaret(IntPtr p0, IntPtr p1, int p2, int p3);
    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "ShowCaret", SetLastError = true)]
    public static extern bool ShowCaret(IntPtr p0);
    /// <summary>
    /// No handle is passed because Win32 keeps at most one caret per thread; this removes the one
    /// the calling thread created.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "DestroyCaret", SetLastError = true)]
    public static extern bool DestroyCaret();
    /// <summary>
    /// Coordinates are client-area pixels of the window that owns the caret.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetCaretPos", SetLastError = true)]
    public static extern bool SetCaretPos(int p0, int p1);
}

public interface IDocumentSource : IDisposable { void Open(ResourceEntry5 p0); void Subscribe(EventHandler p0); void Unsubscribe(EventHandler p0); void Save(ToolStripBar p0); Control AsControl(); bool IsModified { get; } bool CanUndo { get; } bool CanRedo { get; } void Undo(); void Redo(); void Refresh(); byte[] GetModifiedData(); bool CanNavigate(string p0); void Navigate(string p0); }
interface IByteSource : IDisposable { void TryRead(int p0, out byte p1); void Write(int p0, ref byte p1); int Count { get; } void Clear(); }
/// <summary>
/// Backed by byte with explicit numbers 0 through 21, so each name maps to one fixed byte. Renaming
/// a member keeps existing data valid, but changing a number changes which byte reads as that tag.
/// Null = 0 is also what default(ValueTag) yields.
/// </summary>
public enum ValueTag : byte { Null = 0, List = 1, Int8 = 2, Int16 = 3, Int32 = 4, Extended = 5, String = 6, Ident = 7, False = 8, True = 9, Binary = 10, Set = 11, LString = 12, Nil = 13, Collection = 14, Single = 15, Currency = 16, Date = 17, WString = 18, Int64 = 19, Utf8String = 20, Double = 21 }
public interface IEditorCanvas { void AddPaint(EditorPaintHandler p0); void RemovePaint(EditorPaintHandler p0); void AddMouse(EditorMouseHandler p0); void RemoveMouse(EditorMouseHandler p0); void FireMouseDown(EditorMouseHandler p0); void FireMouseUp(EditorMouseHandler p0); void AddResize(EventHandler p0); void RemoveResize(EventHandler p0); void Invalidate(System.Drawing.Rectangle p0); void SetCursor(Cursor p0); void ProcessMouse(System.Drawing.Point p0, MouseButtons p1); void ProcessMouseRelease(System.Drawing.Point p0, MouseButtons p1); void HandleEvent(EventArgs p0); void DrawArea(System.Drawing.Graphics p0, System.Drawing.Rectangle p1); }
public delegate bool CharFilter(char p0);
/// <summary>
/// default(TextSpan) has Start and End both zero.
/// </summary>
struct TextSpan { public int Start; public int End; }
public struct HitRegion { public System.Drawing.Rectangle Bounds; public bool IsActive; }
public interface IStyleProvider { FlagMask[] GetStyleFlags(bool p0); }
public delegate void EditorMouseHandler(IEditorCanvas p0, System.Drawing.Point p1, System.Windows.Forms.MouseButtons p2);
public delegate void EditorPaintHandler(IEditorCanvas p0, System.Drawing.Graphics p1, System.Drawing.Rectangle p2);
public enum RangeKind { WholeTextArea, SingleLine, SinglePosition, PositionToLineEnd, PositionToEnd, LinesBetween }
public interface IHistory { void Undo(); void Redo(); }
public delegate void ChangeHandler(object p0, ItemEventArgs p1);
/// <summary>
/// default(PageMargins) sets every margin and the header and footer heights to zero.
/// </summary>
public struct PageMargins { public int LeftMargin; public int TopMargin; public int RightMargin; public int BottomMargin; public int HeaderHeight; public int FooterHeight; }
/// <summary>
/// default(MatchInfo) has Found false, so a result left unset reads as no match.
/// </summary>
public struct MatchInfo { public bool Found; public int Start; public int Length; public int Line; }
public delegate bool KeyFilter(System.Windows.Forms.Keys p0);
interface IByteTransform { void Initialize(bool p0, CipherOptions p1); int Transform(byte[] p0, int p1, byte[] p2, int p3); string AlgorithmName { get; } int GetBlockSize(); bool IsPartialBlockOkay { get; } void Reset(); }
public enum DiagnosticLevel { Info, Warning, Error }
public delegate void DiagnosticHandler(object p0, DiagnosticArgs p1);
public interface IOutlineSource { System.Collections.Generic.List<TextRange> GetOutlineItems(TextBuffer p0); }
interface IChecksumCalculator { int Update(byte[] p0, int p1); int Update(byte[] p0); }
interface ISessionFactory { IEditorSession CreateSession(); }
public interface ITextScanner { void Replace(EditorContext p0, int p1, int p2, char p3); int IndexOf(EditorContext p0, int p1); void Remove(EditorContext p0, int p1, int p2); int FindMatch(TextBuffer p0, int p1, char p2, char p3); int FindPreviousMatch(TextBuffer p0, int p1, char p2, char p3); }
interface ICipherTransform : IDisposable { void Initialize(bool p0, CipherOptions p1); int GetBlockSize(); int Decrypt(int p0); int DecryptFinal(int p0); byte[] Decrypt(byte[] p0); byte[] Decrypt(byte[] p0, int p1, int p2); int Decrypt(byte[] p0, byte[] p1, int p2); int Decrypt(byte[] p0, int p1, int p2, byte[] p3, int p4); byte[] DecryptFinal(byte[] p0); byte[] DecryptFinal(byte[] p0, int p1, int p2); int Decrypt(byte[] p0, int p1); int DecryptFinal(byte[] p0, byte[] p1, int p2); int DecryptFinal(byte[] p0, int p1, int p2, byte[] p3, int p4); }
interface IEditorSession { bool IsDirty(); object GetState(); void Commit(); }
interface IReleasable { void Release(); }
public delegate byte[] CipherHandler(ResourceId p0, ResourceId p1, ushort p2);
public interface IPagedSource { int GetOffset(); void SetOffset(int p0); int GetLength(); void SetLength(int p0); }

namespace Resource_Cracker.Services
{
    /// <summary>
    /// Members take implicit values in declaration order starting at 0, so Automatic is the value
    /// of an unset field. Inserting or reordering members changes the number behind any stored
    /// preference.
    /// </summary>
    public enum EditorTabPreference { Automatic, Preview, Editor, Script, Hex, Text }
    /// <summary>
    /// System is 0, so an unset field or default(ThemeMode) means System.
    /// </summary>
    public enum ThemeMode { System, Light, Dark }
}

namespace TextEditorPlus.Document
{
    /// <summary>
    /// These enums also number from 0 in declaration order, so None, Normal and None are their
    /// defaults.
    /// </summary>
    public enum IndentStyle { None, Auto, Smart }
    public enum DocumentSelectionMode { Normal, Additive }
    public enum LineViewerStyle { None, FullRow }
}

namespace TextEditorPlus.Common
{
    /// <summary>
    /// Before is 0 and therefore the default of an unset field.
    /// </summary>
    public enum BracketMatchingStyle { Before, After }
}
