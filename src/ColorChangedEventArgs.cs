/*
 * Event data holding a Color and an IsDefault flag, both public.
 */
using System;
using System.Drawing;

public sealed class ColorChangedEventArgs : EventArgs
{
	public Color Color;
	public bool IsDefault;

	public ColorChangedEventArgs()
	{
	}
}
