/*
 * Registers bytes as a dialog template only when a header check passes and loading succeeds. A
 * failed check or a SearchException gives false; any other exception propagates.
 */
using System;

internal static class ModuleLoader
{
	internal static bool TryRegister(DialogTemplate2 target, byte[] c)
	{
		if (!IsDialogData(c))
		{
			return false;
		}
		try
		{
			DialogTemplate3 template;
			template = new DialogTemplate3();
			template.Load(c);
			target.SetData(template);
			return true;
		}
		catch (SearchException)
		{
			return false;
		}
	}

	private static bool IsDialogData(byte[] data)
	{
		if (data == null || data.Length < 19)
			return false;
		if (data[2] == 0xFF && data[3] == 0xFF)
			return false;
		int count = BitConverter.ToUInt16(data, 8);
		return data[4] != 0 && (long)count * 18 > data.Length;
	}
}
