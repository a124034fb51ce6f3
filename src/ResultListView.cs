using System;
using System.Windows.Forms;

/// <summary>
/// A list view that reports when its contents scroll, so an editor laid over one of its cells can
/// be closed before it drifts off its row.
/// </summary>
public sealed class ResultListView : ListView
{
	private const int WM_HSCROLL = 0x114;
	private const int WM_VSCROLL = 0x115;
	private const int WM_MOUSEWHEEL = 0x20A;

	private EventHandler scrolled;

	public void env(EventHandler handler)
	{
		scrolled += handler;
	}

	protected override void WndProc(ref Message m)
	{
		base.WndProc(ref m);
		if (m.Msg == WM_HSCROLL || m.Msg == WM_VSCROLL || m.Msg == WM_MOUSEWHEEL)
		{
			scrolled?.Invoke(this, EventArgs.Empty);
		}
	}
}
