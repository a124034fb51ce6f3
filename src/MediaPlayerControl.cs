/*
 * Shows a media payload inside a WinForms control in one of two ways: decoded frame sequences are
 * animated in a PictureBox by a timer, and anything else is written to a temp file and played
 * through the Media Foundation MFPlay player into a panel. CloseMedia bumps a generation counter
 * and LoadMedia copies it into activeGeneration, so commands and player callbacks that arrive
 * after a close are ignored until the next load. Zoom is a factor applied on top of the
 * fit-to-window scale, laid out by UpdateLayout, and every state change is reported through the
 * changed event. The file also holds a wheel-delta accumulator, an alpha mask helper, a versioned
 * menu record, a resource tree viewer and a title-case edit action.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

internal sealed partial class MediaPlayerControl : UserControl
{
	/// <summary>
	/// Ascending steps for StepZoom, relative to the fit scale; StepZoom relies on this order to
	/// find the next level up or down.
	/// </summary>
	private static readonly float[] ZoomLevels = new float[] { 0.25f, 0.5f, 0.75f, 1f, 1.5f, 2f, 3f, 4f, 6f, 8f };

	private static readonly Guid TimeFormat = Guid.Empty;

	private readonly PlayerCallback callback;

	private List<Bitmap> frames;

	private int frameIndex;

	private int frameDelay = 100;

	private IMediaPlayer player;

	private IMediaItem mediaItem;

	private string tempFilePath;

	private string formatName;

	/// <summary>
	/// Incremented by every CloseMedia; compared with activeGeneration to drop work that belongs to
	/// media already closed.
	/// </summary>
	private int generation;

	private int activeGeneration;

	private bool playing;

	private bool zoomEnabled;

	private bool fitToWindow = true;

	private bool layoutInProgress;

	private float zoomFactor = 1f;

	private Size videoSize;

	/// <summary>
	/// Duration in units of 100 ns; -1 means not yet known, and -2 is stored after a failed seek.
	/// </summary>
	private long durationTicks = -1L;

	private EventHandler changed;

	[DllImport("mfplay.dll", EntryPoint = "MFPCreateMediaPlayer", ExactSpelling = true)]
	private static extern int MFPCreateMediaPlayer([MarshalAs(UnmanagedType.LPWStr)] string url, [MarshalAs(UnmanagedType.Bool)] bool startPlayback, int options, IMediaPlayerCallback playerCallback, IntPtr window, out IMediaPlayer mediaPlayer);

	public MediaPlayerControl()
	{
		callback = new PlayerCallback(this);
		viewport.Dock = DockStyle.Fill;
		viewport.AutoScroll = true;
		viewport.BackColor = Color.Black;
		viewport.Resize += OnViewportResize;
		videoPanel.BackColor = Color.Black;
		videoPanel.Resize += OnVideoPanelResize;
		frameBox.SizeMode = PictureBoxSizeMode.StretchImage;
		frameBox.BackColor = Color.Black;
		frameBox.Visible = false;
		viewport.Controls.Add(videoPanel);
		viewport.Controls.Add(frameBox);
		frameTimer.Tick += OnFrameTimerTick;
		progressTimer.Interval = 200;
		progressTimer.Tick += OnProgressTimerTick;
		AttachWheelZoom(viewport);
		AttachWheelZoom(videoPanel);
		AttachWheelZoom(frameBox);
		messageLabel.Dock = DockStyle.Fill;
		messageLabel.TextAlign = ContentAlignment.MiddleCenter;
		messageLabel.ForeColor = ThemeManager.GetDisabledTextColor();
		messageLabel.BackColor = ThemeManager.GetBackgroundColor();
		messageLabel.Visible = false;
		BackColor = Color.Black;
		Controls.Add(viewport);
		Controls.Add(messageLabel);
	}

	public void AddChangedListener(EventHandler x)
	{
		// Retries the combine until no other thread has replaced the delegate between the read and
		// the CompareExchange, so concurrent adds are not lost.
		EventHandler eventHandler = this.changed;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, x);
			eventHandler = Interlocked.CompareExchange(ref this.changed, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void RemoveChangedListener(EventHandler x)
	{
		// Same retry loop as AddChangedListener, using Delegate.Remove.
		EventHandler eventHandler = this.changed;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, x);
			eventHandler = Interlocked.CompareExchange(ref this.changed, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public bool HasContent()
	{
		if ((frames == null || frames.Count <= 0) && player == null)
		{
			return false;
		}
		return true;
	}

	public bool HasTimeline()
	{
		if (frames != null)
		{
			return frames.Count >= 1;
		}
		if (player == null || durationTicks <= 0)
		{
			return false;
		}
		return true;
	}

	public bool IsPlaying()
	{
		return playing;
	}

	public bool IsPlayable()
	{
		if (frames == null)
		{
			if (player != null)
			{
				// Player-backed media only counts as playable (and zoomable) when the caller
				// enabled zoom at load time.
				return zoomEnabled;
			}
			return false;
		}
		return true;
	}

	public double GetPosition()
	{
		if (frames != null)
		{
			// For example, frame 5 with a 100 ms delay gives 0.5 seconds.
			return (double)frameIndex * ((double)frameDelay / 1000.0);
		}
		long num = QueryTime(false);
		if (num >= 0)
		{
			// Player times are in 100 ns units, so 25,000,000 gives 2.5 seconds.
			return (double)num / 10000000.0;
		}
		return 0.0;
	}

	public double GetDuration()
	{
		if (frames != null)
		{
			// A single-frame image still reports one frame's worth of duration.
			return (double)Math.Max(1, frames.Count) * ((double)frameDelay / 1000.0);
		}
		if (durationTicks <= 0)
		{
			// Queries the player lazily and caches only a positive answer, so an unknown duration
			// is asked again on the next call.
			long num = QueryTime(true);
			if (num > 0)
			{
				durationTicks = num;
			}
		}
		if (durationTicks <= 0)
		{
			return 0.0;
		}
		return (double)durationTicks / 10000000.0;
	}

	public string GetTimeDisplay()
	{
		double num = GetDuration();
		string text = FormatTime(GetPosition());
		if (!(num > 0.0))
		{
			return text;
		}
		return text + StringTable.epw(2070971566) + FormatTime(num);
	}

	public string GetZoomText()
	{
		string text = string.Format(StringTable.epw(2070971611), GetEffectiveZoom() * 100f);
		if (!fitToWindow)
		{
			return text;
		}
		return text + StringTable.epw(2070971577);
	}

	public static string FormatTime(double x)
	{
		if (x < 0.0 || double.IsNaN(x) || double.IsInfinity(x))
		{
			x = 0.0;
		}
		// Rounds to whole seconds and passes minutes and seconds to the format; 125.4 becomes 125,
		// giving 2 and 5.
		int num = (int)Math.Round(x);
		return string.Format(StringTable.epw(2070971592), num / 60, num % 60);
	}

	public void LoadMedia(byte[] data, string extension, bool enableZoom)
	{
		// Closing first increments generation; copying it right after makes this load the current
		// one.
		CloseMedia();
		activeGeneration = generation;
		zoomEnabled = enableZoom;
		fitToWindow = true;
		zoomFactor = 1f;
		videoSize = Size.Empty;
		durationTicks = -1L;
		messageLabel.Visible = false;
		viewport.Visible = true;
		formatName = CursorDecoder.GetFormatName(data);
		List<Bitmap> decoded;
		int delay;
		bool cached = CursorDecoder.TakeCached(data, out decoded, out delay);
		// A cache hit with a null result skips decoding and goes straight to the player.
		if ((cached && decoded != null) || (!cached && CursorDecoder.DecodeFrames(data, out decoded, out delay)))
		{
			ShowFrames(decoded, delay);
			return;
		}
		string text = Path.Combine(Path.GetTempPath(), StringTable.epw(2071064498));
		Directory.CreateDirectory(text);
		// A fresh GUID keeps each load's temp file distinct; CloseMedia deletes it.
		tempFilePath = Path.Combine(text, StringTable.epw(2070971641) + Guid.NewGuid().ToString(StringTable.epw(2070971624)) + extension);
		try
		{
			File.WriteAllBytes(tempFilePath, data ?? new byte[0]);
			frameBox.Visible = false;
			videoPanel.Visible = true;
			videoPanel.Dock = DockStyle.None;
			// The panel needs a real handle and a non-zero size before MFPCreateMediaPlayer is
			// given it as the video window.
			videoPanel.Bounds = new Rectangle(Point.Empty, new Size(Math.Max(2, viewport.ClientSize.Width), Math.Max(2, viewport.ClientSize.Height)));
			if (!videoPanel.IsHandleCreated)
			{
				videoPanel.CreateControl();
			}
			IMediaPlayer created;
			int num = MFPCreateMediaPlayer(null, false, 0, callback, videoPanel.Handle, out created);
			if (num < 0)
			{
				// A negative HRESULT means creation failed; the exception lands in the
				// COMException handler below.
				Marshal.ThrowExceptionForHR(num);
			}
			player = created;
			player.CreateMediaItem(tempFilePath, true, IntPtr.Zero, out mediaItem);
			player.SetMediaItem(mediaItem);
			player.Play();
			try
			{
				player.SetRate(1f);
				player.SetSeekMode(0u);
				// These settings are optional; their failures are ignored so playback continues
				// with the player's defaults.
				player.SetLoop(1u);
			}
			catch (COMException)
			{
			}
			playing = true;
			UpdateVideoSize();
			UpdateLayout();
			progressTimer.Start();
			RaiseChanged();
		}
		catch (COMException ex)
		{
			CloseMedia();
			// CloseMedia bumped the generation again, so it is restored here or ShowError would
			// discard the message.
			activeGeneration = generation;
			ShowError(ex.Message);
		}
		catch
		{
			CloseMedia();
			// Any other failure still frees the player and temp file before propagating.
			throw;
		}
	}

	public void CloseMedia()
	{
		// Makes every pending callback, timer tick and queued invoke from the current media stale.
		generation++;
		playing = false;
		frameTimer.Stop();
		progressTimer.Stop();
		fitToWindow = true;
		zoomFactor = 1f;
		videoSize = Size.Empty;
		durationTicks = -1L;
		if (frameBox != null && !frameBox.IsDisposed)
		{
			frameBox.Image = null;
			frameBox.Visible = false;
		}
		if (frames != null)
		{
			foreach (Bitmap frame in frames)
			{
				frame.Dispose();
			}
			frames = null;
		}
		// Fields are cleared before the COM calls so re-entrant code sees no media; the player is
		// shut down, then the item released, then the callback and player released, and each step
		// has its own catch so one failure does not skip the rest.
		IMediaItem item = mediaItem;
		mediaItem = null;
		IMediaPlayer mediaPlayer = player;
		player = null;
		if (mediaPlayer != null)
		{
			try
			{
				mediaPlayer.Shutdown();
			}
			catch (Exception)
			{
			}
		}
		if (item != null)
		{
			try
			{
				Marshal.FinalReleaseComObject(item);
			}
			catch (Exception)
			{
			}
		}
		if (mediaPlayer != null)
		{
			try
			{
				mediaPlayer.ReleaseCallback();
			}
			catch (Exception)
			{
			}
			try
			{
				Marshal.FinalReleaseComObject(mediaPlayer);
			}
			catch (Exception)
			{
			}
		}
		// Deletion errors, such as a file still locked by the player, are ignored.
		string path = tempFilePath;
		tempFilePath = null;
		if (path != null)
		{
			try
			{
				File.Delete(path);
			}
			catch (Exception)
			{
			}
		}
	}

	/// <summary>
	/// Requires a non-empty list; it takes ownership of the bitmaps, which CloseMedia disposes.
	/// </summary>
	private void ShowFrames(List<Bitmap> x, int y)
	{
		frames = x;
		frameIndex = 0;
		// Delays below 20 ms are raised to 20, which also sets the timer interval.
		frameDelay = Math.Max(20, y);
		frameBox.Image = frames[0];
		frameBox.Visible = true;
		videoPanel.Visible = false;
		// A single frame is a still image, so no timers are started.
		playing = frames.Count > 1;
		frameTimer.Interval = frameDelay;
		fitToWindow = true;
		zoomFactor = 1f;
		UpdateLayout();
		if (playing)
		{
			frameTimer.Start();
			progressTimer.Start();
		}
		RaiseChanged();
	}

	private void AdvanceFrame()
	{
		if (frames == null || frames.Count < 2 || activeGeneration != generation)
		{
			frameTimer.Stop();
			return;
		}
		// Wraps to frame 0 after the last frame, so the animation loops.
		frameIndex = (frameIndex + 1) % frames.Count;
		frameBox.Image = frames[frameIndex];
	}

	public void TogglePlayback()
	{
		if (frames != null && frames.Count > 0 && activeGeneration == generation)
		{
			if (frameTimer.Enabled)
			{
				frameTimer.Stop();
				progressTimer.Stop();
				playing = false;
			}
			else if (frames.Count > 1)
			{
				frameTimer.Start();
				progressTimer.Start();
				playing = true;
			}
			RaiseChanged();
		}
		else if (player != null && !(tempFilePath == null) && activeGeneration == generation)
		{
			try
			{
				if (playing)
				{
					player.Pause();
					progressTimer.Stop();
					playing = false;
				}
				else
				{
					// When paused within 2,000,000 units (0.2 s) of the end, playback restarts
					// from the beginning instead of resuming at the end.
					if (durationTicks > 0 && QueryTime(false) >= durationTicks - 2000000)
					{
						SetPositionTicks(0L);
					}
					player.Play();
					progressTimer.Start();
					playing = true;
				}
				RaiseChanged();
			}
			catch (COMException ex)
			{
				ShowError(ex.Message);
			}
		}
	}

	public void StopPlayback()
	{
		if (frames != null && frames.Count > 0 && activeGeneration == generation)
		{
			frameTimer.Stop();
			progressTimer.Stop();
			playing = false;
			frameIndex = 0;
			frameBox.Image = frames[0];
			RaiseChanged();
			return;
		}
		if (player == null || activeGeneration != generation)
		{
			return;
		}
		try
		{
			// COM errors while stopping are ignored; the state below is reset regardless.
			player.Stop();
			SetPositionTicks(0L);
			RefreshVideo();
		}
		catch (COMException)
		{
		}
		progressTimer.Stop();
		playing = false;
		RaiseChanged();
	}

	public void SeekTo(double x)
	{
		if (x < 0.0)
		{
			x = 0.0;
		}
		if (x > 1.0)
		{
			x = 1.0;
		}
		if (frames != null && frames.Count > 0 && activeGeneration == generation)
		{
			// For 10 frames and x = 0.5, 4.5 rounds to even, giving frame 4.
			frameIndex = ((frames.Count == 1) ? 0 : ((int)Math.Round(x * (double)(frames.Count - 1))));
			frameBox.Image = frames[frameIndex];
			RaiseChanged();
		}
		else
		{
			if (player == null || activeGeneration != generation || durationTicks <= 0)
			{
				return;
			}
			try
			{
				// Seeks to a fraction of the cached duration, such as 0.25 of 40,000,000 giving
				// 10,000,000.
				SetPositionTicks((long)(x * (double)durationTicks));
				RefreshVideo();
			}
			catch (COMException)
			{
				// A negative duration blocks further seeks until GetDuration or OnMediaReady
				// stores a positive value again.
				durationTicks = -2L;
			}
			RaiseChanged();
		}
	}

	public void ZoomIn()
	{
		if (IsPlayable())
		{
			StepZoom(1);
		}
	}

	public void ZoomOut()
	{
		if (IsPlayable())
		{
			StepZoom(-1);
		}
	}

	public void ZoomToFit()
	{
		fitToWindow = true;
		zoomFactor = 1f;
		UpdateLayout();
		RaiseChanged();
	}

	public void ZoomToActual()
	{
		fitToWindow = false;
		float num = GetFitScale();
		// Cancels the fit scale so the effective zoom is 1; a fit scale of 0.5 gives a factor of
		// 2.
		zoomFactor = ((num > 0.01f) ? (1f / num) : 1f);
		UpdateLayout();
		RaiseChanged();
	}

	private void RefreshVideo()
	{
		if (player == null || activeGeneration != generation)
		{
			return;
		}
		try
		{
			player.Refresh();
		}
		catch (Exception)
		{
		}
	}

	private void StepZoom(int x)
	{
		// Fit-to-window counts as factor 1, so the first step up from fit goes to 1.5.
		float num = (fitToWindow ? 1f : zoomFactor);
		float num2 = num;
		if (x > 0)
		{
			float[] array = ZoomLevels;
			foreach (float num3 in array)
			{
				// Takes the first level above the current one; at 8 nothing is larger, so the
				// factor stays.
				if (num3 > num + 0.001f)
				{
					num2 = num3;
					break;
				}
			}
		}
		else
		{
			float[] array = ZoomLevels;
			foreach (float num4 in array)
			{
				// Keeps overwriting, so the last (largest) level below the current one wins; from
				// 1.5 this gives 1.
				if (num4 < num - 0.001f)
				{
					num2 = num4;
				}
			}
		}
		fitToWindow = false;
		zoomFactor = num2;
		UpdateLayout();
		RaiseChanged();
	}

	private void AttachWheelZoom(Control x)
	{
		x.MouseWheel += OnMouseWheelZoom;
	}

	private float GetFitScale()
	{
		Size clientSize = viewport.ClientSize;
		Size size = GetContentSize();
		if (clientSize.Width < 2 || clientSize.Height < 2 || size.Width < 1 || size.Height < 1)
		{
			return 1f;
		}
		// For an 800x600 client and 400x400 content this is min(2, 1.5) = 1.5.
		return Math.Min((float)clientSize.Width / (float)size.Width, (float)clientSize.Height / (float)size.Height);
	}

	private float GetEffectiveZoom()
	{
		return GetFitScale() * (fitToWindow ? 1f : zoomFactor);
	}

	private Size GetContentSize()
	{
		if (frames != null && frameBox.Image != null)
		{
			return frameBox.Image.Size;
		}
		if (videoSize.Width > 0 && videoSize.Height > 0)
		{
			return videoSize;
		}
		// With no known content size the client size is used, which makes the fit scale 1.
		Size clientSize = viewport.ClientSize;
		return new Size(Math.Max(1, clientSize.Width), Math.Max(1, clientSize.Height));
	}

	private void UpdateLayout()
	{
		// Setting sizes and AutoScrollMinSize can resize the viewport and re-enter through
		// OnViewportResize; the flag stops that recursion.
		if (layoutInProgress || !IsHandleCreated)
		{
			return;
		}
		if (!IsPlayable())
		{
			if (player != null)
			{
				frameBox.Visible = false;
				videoPanel.Visible = true;
				// Without zoom the player panel just fills the viewport.
				videoPanel.Dock = DockStyle.Fill;
			}
			return;
		}
		layoutInProgress = true;
		try
		{
			Size clientSize = viewport.ClientSize;
			if (clientSize.Width < 2 || clientSize.Height < 2)
			{
				return;
			}
			bool showFrames = frames != null;
			Control shown;
			if (!showFrames)
			{
				shown = videoPanel;
			}
			else
			{
				shown = frameBox;
			}
			Control hidden;
			if (!showFrames)
			{
				hidden = frameBox;
			}
			else
			{
				hidden = videoPanel;
			}
			hidden.Dock = DockStyle.None;
			hidden.Visible = false;
			// The hidden control is shrunk to 1x1 so it cannot widen the scroll area.
			hidden.Bounds = new Rectangle(0, 0, 1, 1);
			shown.Visible = true;
			shown.Dock = DockStyle.None;
			shown.BringToFront();
			float num = GetEffectiveZoom();
			Size size = GetContentSize();
			int num2 = Math.Max(1, (int)Math.Round((double)size.Width * (double)num));
			int num3 = Math.Max(1, (int)Math.Round((double)size.Height * (double)num));
			// Content that fits, within one pixel, is centred; 400x300 at zoom 1.5 is 600x450,
			// placed at (100, 75) in an 800x600 client.
			if (num2 <= clientSize.Width + 1 && num3 <= clientSize.Height + 1)
			{
				viewport.AutoScrollMinSize = Size.Empty;
				shown.Size = new Size(num2, num3);
				shown.Location = new Point(Math.Max(0, (clientSize.Width - num2) / 2), Math.Max(0, (clientSize.Height - num3) / 2));
				return;
			}
			shown.Location = Point.Empty;
			shown.Size = new Size(num2, num3);
			// Larger content is pinned to the origin and the viewport scrolls over its full size.
			viewport.AutoScrollMinSize = shown.Size;
		}
		finally
		{
			layoutInProgress = false;
		}
	}

	private void UpdateVideoSize()
	{
		if (player == null)
		{
			return;
		}
		// Two 8-byte buffers receive two 32-bit values each; only the first, read as width and
		// height, is used.
		IntPtr intPtr = Marshal.AllocHGlobal(8);
		IntPtr intPtr2 = Marshal.AllocHGlobal(8);
		try
		{
			player.GetVideoSize(intPtr, intPtr2);
			int num = Marshal.ReadInt32(intPtr);
			int num2 = Marshal.ReadInt32(intPtr, 4);
			// A non-positive size leaves the previous videoSize in place.
			if (num > 0 && num2 > 0)
			{
				videoSize = new Size(num, num2);
			}
		}
		catch (Exception)
		{
		}
		finally
		{
			Marshal.FreeHGlobal(intPtr);
			Marshal.FreeHGlobal(intPtr2);
		}
	}

	private long QueryTime(bool duration)
	{
		if (player == null || activeGeneration != generation)
		{
			return -1L;
		}
		// The 24-byte buffer is zeroed so a call that fills nothing reads as tag 0 and is
		// rejected.
		IntPtr intPtr = Marshal.AllocHGlobal(24);
		try
		{
			for (int num = 0; num < 24; num++)
			{
				Marshal.WriteByte(intPtr, num, 0);
			}
			Guid guid = TimeFormat;
			if (duration)
			{
				player.GetDuration(ref guid, intPtr);
			}
			else
			{
				player.GetPosition(ref guid, intPtr);
			}
			short num2 = Marshal.ReadInt16(intPtr);
			// Only tags 20 and 21 carry the 64-bit time read at offset 8; any other tag, a missing
			// player, a stale generation or an exception returns -1.
			if (num2 != 20 && num2 != 21)
			{
				return -1L;
			}
			return Marshal.ReadInt64(intPtr, 8);
		}
		catch (Exception)
		{
			return -1L;
		}
		finally
		{
			Marshal.FreeHGlobal(intPtr);
		}
	}

	private void SetPositionTicks(long x)
	{
		if (player == null)
		{
			return;
		}
		Guid guid = TimeFormat;
		IntPtr intPtr = Marshal.AllocHGlobal(24);
		try
		{
			for (int num = 0; num < 24; num++)
			{
				Marshal.WriteByte(intPtr, num, 0);
			}
			// Writes the same layout QueryTime reads: tag 20 at offset 0 and the time at offset 8;
			// COM errors propagate to the callers.
			Marshal.WriteInt16(intPtr, 20);
			Marshal.WriteInt64(intPtr, 8, x);
			player.SetPosition(ref guid, intPtr);
		}
		finally
		{
			Marshal.FreeHGlobal(intPtr);
		}
	}

	private void RaiseChanged()
	{
		if (IsDisposed)
		{
			return;
		}
		if (InvokeRequired)
		{
			try
			{
				// Re-posts itself to the UI thread; the failure to post is ignored.
				BeginInvoke(new Action(RaiseChanged));
			}
			catch (InvalidOperationException)
			{
			}
			return;
		}
		this.changed?.Invoke(this, EventArgs.Empty);
	}

	internal void OnPlayerEvent(int eventType, int result)
	{
		// Called from the player callback, possibly off the UI thread; events for media already
		// closed are dropped.
		if (activeGeneration != generation || IsDisposed)
		{
			return;
		}
		if (result < 0 || eventType == 10)
		{
			string text;
			try
			{
				// For a non-negative result GetExceptionForHR returns null, so this throws and the
				// fallback text with the formatted code is used.
				text = Marshal.GetExceptionForHR(result).Message;
			}
			catch (Exception)
			{
				text = StringTable.epw(2071041120) + result.ToString(StringTable.epw(2071061061));
			}
			ShowError(text);
		}
		else if (eventType == 11)
		{
			Action action = OnPlaybackEnded;
			if (InvokeRequired)
			{
				BeginInvoke(action);
			}
			else
			{
				action();
			}
		}
		else if (eventType == 0 || eventType == 6)
		{
			Action action = OnMediaReady;
			if (InvokeRequired)
			{
				BeginInvoke(action);
			}
			else
			{
				action();
			}
		}
	}

	private void ShowError(string x)
	{
		if (activeGeneration != generation || IsDisposed)
		{
			return;
		}
		if (InvokeRequired)
		{
			// Re-enters on the UI thread, where the generation check runs again.
			BeginInvoke(new Action(delegate
			{
				ShowError(x);
			}));
		}
		else
		{
			// The error replaces the viewport with the message label and stops progress updates.
			viewport.Visible = false;
			string text = (string.IsNullOrEmpty(formatName) ? LocalizedStrings.bof() : string.Format(LocalizedStrings.bog(), formatName));
			messageLabel.Text = text + StringTable.epw(2070971408) + x + StringTable.epw(2070971451);
			messageLabel.Visible = true;
			playing = false;
			progressTimer.Stop();
			RaiseChanged();
		}
	}

	protected override void OnVisibleChanged(EventArgs x)
	{
		base.OnVisibleChanged(x);
		if (Visible)
		{
			UpdateLayout();
			RefreshVideo();
		}
	}

	protected override void Dispose(bool x)
	{
		if (x)
		{
			// Releases the player and temp file before the timers go away.
			CloseMedia();
			progressTimer.Dispose();
			frameTimer.Dispose();
		}
		base.Dispose(x);
	}

	private void OnViewportResize(object x, EventArgs y)
	{
		UpdateLayout();
	}

	private void OnVideoPanelResize(object x, EventArgs y)
	{
		// Asks the player to repaint the video after the panel changes size.
		RefreshVideo();
	}

	private void OnFrameTimerTick(object x, EventArgs y)
	{
		AdvanceFrame();
	}

	private void OnProgressTimerTick(object x, EventArgs y)
	{
		// Progress listeners are only pinged while something plays.
		if (playing)
		{
			RaiseChanged();
		}
	}

	private void OnMouseWheelZoom(object x, MouseEventArgs y)
	{
		// Only Ctrl plus wheel zooms; otherwise the wheel scrolls as usual.
		if ((Control.ModifierKeys & Keys.Control) != 0 && IsPlayable())
		{
			if (y.Delta > 0)
			{
				ZoomIn();
			}
			else
			{
				ZoomOut();
			}
			if (y is HandledMouseEventArgs handledMouseEventArgs)
			{
				// Marking the event handled keeps the viewport from also scrolling.
				handledMouseEventArgs.Handled = true;
			}
		}
	}

	private void OnPlaybackEnded()
	{
		playing = false;
		progressTimer.Stop();
		RaiseChanged();
	}

	private void OnMediaReady()
	{
		if (activeGeneration == generation && !IsDisposed)
		{
			// Once the player reports ready, size and duration become known and the layout is
			// redone with them.
			UpdateVideoSize();
			long num = QueryTime(true);
			if (num > 0)
			{
				durationTicks = num;
			}
			UpdateLayout();
			RaiseChanged();
		}
	}

	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	private sealed partial class PlayerCallback : IMediaPlayerCallback
	{
		/// <summary>
		/// The control whose OnPlayerEvent receives every player notification.
		/// </summary>
		private readonly MediaPlayerControl owner;

		public PlayerCallback(MediaPlayerControl x)
		{
			owner = x;
		}

		/// <summary>
		/// The event header starts with the event type and its HRESULT.
		/// </summary>
		public void OnMediaPlayerEvent(IntPtr eventHeader)
		{
			owner.OnPlayerEvent(Marshal.ReadInt32(eventHeader), Marshal.ReadInt32(eventHeader, 4));
		}
	}

	/// <summary>
	/// The methods are declared in the order of the native interface's slots; reordering or
	/// removing one would call the wrong native method.
	/// </summary>
	[ComImport]
	[Guid("A714590A-58AF-430a-85BF-44F5EC838D85")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	private interface IMediaPlayer
	{
		void Play();

		void Pause();

		void Stop();

		void Close();

		void SetPosition(ref Guid timeFormat, IntPtr value);

		void GetPosition(ref Guid timeFormat, IntPtr value);

		void GetDuration(ref Guid timeFormat, IntPtr value);

		void SetVolume(float value);

		void GetVolume(out float value);

		void GetRateRange([MarshalAs(UnmanagedType.Bool)] bool forward, out float slowest, out float fastest);

		void GetIntState(out int state);

		void CreateMediaItem([MarshalAs(UnmanagedType.LPWStr)] string url, [MarshalAs(UnmanagedType.Bool)] bool sync, IntPtr userData, out IMediaItem item);

		void CreateMediaItemFromHandle(IntPtr source, [MarshalAs(UnmanagedType.Bool)] bool sync, IntPtr userData, out IMediaItem item);

		void SetMediaItem(IMediaItem item);

		void Shutdown();

		void GetMediaItem(out IMediaItem item);

		void GetRate(out float rate);

		void SetRate(float rate);

		void GetBalance(out float balance);

		void SetBalance(float balance);

		void GetMuted([MarshalAs(UnmanagedType.Bool)] out bool muted);

		void SetMuted([MarshalAs(UnmanagedType.Bool)] bool muted);

		void GetVideoSize(IntPtr size, IntPtr aspectRatio);

		void GetFrameRect(IntPtr minSize, IntPtr maxSize);

		void SetVideoWindow(IntPtr rect);

		void SetOverlay(IntPtr rect);

		void SetLoop(uint mode);

		void GetLoop(out uint mode);

		void GetOwner(out IntPtr window);

		void Refresh();

		void SetSeekMode(uint value);

		void GetSeekMode(out uint value);

		void SetWindowVisibility(IntPtr target, [MarshalAs(UnmanagedType.Bool)] bool visible);

		void SetOwnerWindow(IntPtr window);

		void Release();

		void ReleaseCallback();
	}

	/// <summary>
	/// Implemented by PlayerCallback and handed to MFPCreateMediaPlayer so the native player can
	/// report events.
	/// </summary>
	[ComImport]
	[Guid("766C8FFB-5FDB-4fea-A28D-B912996F51BD")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	private interface IMediaPlayerCallback
	{
		[PreserveSig]
		void OnMediaPlayerEvent(IntPtr eventHeader);
	}

	/// <summary>
	/// A media item of the player; it is only stored and released, so no members are declared.
	/// </summary>
	[ComImport]
	[Guid("90EB3E6B-ECBF-45cc-B1DA-C6FE3EA70D57")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	private interface IMediaItem
	{
	}

	private readonly Panel viewport = new Panel();

	private readonly Panel videoPanel = new Panel();

	private readonly PictureBox frameBox = new PictureBox();

	private readonly Label messageLabel = new Label();

	private readonly System.Windows.Forms.Timer frameTimer = new System.Windows.Forms.Timer();

	private readonly System.Windows.Forms.Timer progressTimer = new System.Windows.Forms.Timer();
}

internal sealed class MouseWheelAccumulator
{
	/// <summary>
	/// Wheel delta not yet turned into whole lines.
	/// </summary>
	private int accumulatedDelta;

	public int ConsumeWheelDelta(MouseEventArgs x)
	{
		accumulatedDelta += x.Delta;
		int num = Math.Max(SystemInformation.MouseWheelScrollLines, 1);
		// With 3 lines per notch, a delta of 120 yields 3; a delta of 50 yields 1.
		int result = accumulatedDelta * num / 120;
		// Keeps the part below 120 / lines; after 50 with 3 lines, 10 is carried to the next call.
		accumulatedDelta %= Math.Max(1, 120 / num);
		return result;
	}
}

internal static class PixelMasks
{
	public static int ExtractAlphaBits(int x)
	{
		// Keeps only bits 24 to 31 of the value and clears the rest.
		return x & -16777216;
	}
}

public sealed class VersionedRecord : MenuItemResource
{
	private uint version;

	private MenuItemList2 payload = new MenuItemList2();

	public MenuItemList2 GetPayload()
	{
		return payload;
	}

	public void SetPayload(MenuItemList2 x)
	{
		payload = x;
	}

	public uint GetVersion()
	{
		return version;
	}

	public void SetVersion(uint x)
	{
		version = x;
	}

	internal override IntPtr ReadFromMemory(IntPtr x)
	{
		// The base fields come first, then the version on a 4-byte boundary, then the payload; the
		// returned pointer is where the payload ended.
		x = base.ReadFromMemory(x);
		x = BinaryHelpers.AlignUp4(x);
		version = (uint)Marshal.ReadInt32(x);
		x = new IntPtr(x.ToInt64() + 4);
		return payload.ReadFromMemory(x);
	}

	internal override void Serialize(BinaryWriter x)
	{
		base.Serialize(x);
		// Mirrors ReadFromMemory: the same padding and field order, so a written record reads back
		// unchanged.
		BinaryHelpers.PadStreamTo4(x);
		x.Write(version);
		payload.WriteTo(x);
	}

	public override string GetDisplayText(int x)
	{
		StringBuilder stringBuilder = new StringBuilder();
		// Indents by x spaces and substitutes within ItemText, using empty text when it is null,
		// before appending the payload's own formatting.
		stringBuilder.AppendLine(string.Format(StringTable.epw(2071043778), new string(' ', x), (ItemText == null) ? string.Empty : ItemText.Replace(StringTable.epw(2071043793), StringTable.epw(2071043801))));
		stringBuilder.Append(payload.ToFormattedString(x));
		return stringBuilder.ToString();
	}
}

public sealed class ResourceTreeViewer : BinaryDocumentView
{
	private readonly TreeView tree = new TreeView();

	private readonly Label errorLabel = new Label();

	private byte[] data;

	private readonly FormatOptions findOptions = new FormatOptions();

	public ResourceTreeViewer()
	{
		tree.Dock = DockStyle.Fill;
		tree.HideSelection = false;
		errorLabel.Dock = DockStyle.Top;
		errorLabel.AutoSize = true;
		errorLabel.Visible = false;
		errorLabel.ForeColor = Color.DarkRed;
		errorLabel.Padding = new Padding(6);
		Controls.Add(tree);
		Controls.Add(errorLabel);
	}

	public override void Save(ToolStripBar x)
	{
		// Adds a single toolbar button that opens the tree search.
		x.AddButton(LocalizedStrings.avy(), IconCache.GetWarningIcon(), OnFindClick, LocalizedStrings.bmz());
	}

	public override bool ProcessHostKey(Control x, IWin32Window y, bool @as)
	{
		// Only keys aimed at the tree are handled; returning true tells the host the key was
		// consumed.
		if (!TextFinder.IsControlWithin(tree, x))
		{
			return false;
		}
		TextFinder.FindInTree(y, tree, findOptions, @as);
		return true;
	}

	protected override void OnBytesLoaded(byte[] x)
	{
		data = x ?? new byte[0];
		tree.Nodes.Clear();
		// On a parse failure the tree stays empty and disabled under the error text, or a default
		// message when no error is given.
		if (!ResourceParser.TryParseResources(data, out TreeNode3 root, out string error))
		{
			errorLabel.Text = error ?? LocalizedStrings.bor();
			errorLabel.Visible = true;
			tree.Enabled = false;
		}
		else
		{
			errorLabel.Visible = false;
			tree.Enabled = true;
			tree.Nodes.Add(BuildNode(root));
			tree.ExpandAll();
		}
	}

	private static TreeNode BuildNode(TreeNode3 x)
	{
		// Copies the parsed node and all its children recursively into TreeView nodes.
		TreeNode treeNode = new TreeNode(x.Text);
		foreach (TreeNode3 item in x.Children)
		{
			treeNode.Nodes.Add(BuildNode(item));
		}
		return treeNode;
	}

	protected override byte[] ReadOriginalBytes()
	{
		// Returns the bytes as loaded; a null load was stored as an empty array.
		return data ?? new byte[0];
	}

	private void OnFindClick(object x, EventArgs y)
	{
		TextFinder.FindInTree(FindForm(), tree, findOptions, false);
	}
}

public sealed class TitleCaseFormatter : SelectionEditAction
{
	protected override void ApplyToRange(TextBuffer x, int y, int @as)
	{
		StringBuilder stringBuilder = new StringBuilder(x.GetText(y, @as));
		for (int i = 0; i < stringBuilder.Length; i++)
		{
			// Uppercases each character that follows a non-letter, so "hello world-foo" becomes
			// "hello World-Foo" and "2nd" becomes "2Nd"; the first character is never changed.
			if (!char.IsLetter(stringBuilder[i]) && i < stringBuilder.Length - 1)
			{
				stringBuilder[i + 1] = char.ToUpper(stringBuilder[i + 1]);
			}
		}
		// Writes the converted text back over the same range.
		x.ReplaceText(y, @as, stringBuilder.ToString());
	}
}
