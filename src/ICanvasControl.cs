/// <summary>
/// An editor canvas with its own clipboard and selection commands; the main window's Edit menu
/// calls these when the focus is inside it.
/// </summary>
public interface ICanvasControl
{
    bool CanCut();

    bool CanCopy();

    bool CanPaste();

    bool CanSelectAll();

    void Cut();

    void Copy();

    void Paste();

    void SelectAll();
}
