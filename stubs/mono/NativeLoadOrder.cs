// Mono-on-Linux glue, not part of the program's own code. Magick.NET's native library carries its
// own copies of glib and fontconfig. Loaded the usual way into a process that also uses
// libgdiplus (System.Drawing under Mono), one library binds to the other's copies and the process
// aborts or loses its fonts, whichever comes first. Before any code of this assembly runs,
// libgdiplus is loaded into the global scope and Magick's library with its own symbols first
// (RTLD_DEEPBIND) and kept out of the global scope.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Method, Inherited = false)]
	internal sealed class ModuleInitializerAttribute : Attribute
	{
	}
}

internal static class NativeLoadOrder
{
	private const int RTLD_LAZY = 0x001;
	private const int RTLD_NOW = 0x002;
	private const int RTLD_DEEPBIND = 0x008;
	private const int RTLD_GLOBAL = 0x100;

	[DllImport("libdl.so.2")]
	private static extern IntPtr dlopen(string file, int mode);

	[ModuleInitializer]
	internal static void Load()
	{
		if (Environment.OSVersion.Platform != PlatformID.Unix)
		{
			return;
		}
		string arch = RuntimeInformation.ProcessArchitecture == Architecture.Arm64 ? "arm64" : "x64";
		string folder = Path.GetDirectoryName(typeof(NativeLoadOrder).Assembly.Location);
		dlopen("libgdiplus.so.0", RTLD_NOW | RTLD_GLOBAL);
		dlopen(Path.Combine(folder, "libMagick.Native-Q8-" + arch + ".dll.so"), RTLD_LAZY | RTLD_DEEPBIND);
	}
}
