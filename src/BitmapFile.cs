/*
 * Loads a bitmap file by splitting its bytes into the file header and the DIB that follows it.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>ビットマップファイルを表します。</summary>
public sealed class BitmapFile {
	private GdiNative.BITMAPFILEHEADER fileHeader;
	private DibImage body;
	/// <summary>指定したファイルから<see cref="BitmapFile"/>クラスの新しいインスタンスを初期化します。</summary>
	/// <param name="fileName">ビットマップファイルのパスを指定します。</param>
	/// <exception cref="ArgumentNullException">[fileName] が null です。</exception>
	/// <exception cref="System.IO.FileNotFoundException">[fileName] のファイルが見つかりません。</exception>
	public BitmapFile(string fileName) {
		byte[] array = System.IO.File.ReadAllBytes(fileName);
		// The header bytes are copied into unmanaged memory and marshaled into the struct; the
		// finally frees that memory even when the copy throws, as it does for a file shorter than
		// the header.
		IntPtr intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(fileHeader));
		try {
			Marshal.Copy(array, 0, intPtr, Marshal.SizeOf(fileHeader));
			fileHeader = (GdiNative.BITMAPFILEHEADER)Marshal.PtrToStructure(intPtr, typeof(GdiNative.BITMAPFILEHEADER));
		} finally {
			Marshal.FreeHGlobal(intPtr);
		}
		// Example: a file 40 bytes longer than the header gives a 40-byte body array.
		int num = array.Length-Marshal.SizeOf(fileHeader);
		byte[] array2 = new byte[num];
		Buffer.BlockCopy(array, Marshal.SizeOf(fileHeader), array2, 0, num);
		body = new DibImage(array2);
	}
	/// <summary>ビットマップファイルのデータを取得します。</summary>
	public DibImage GetBody() {
		return body;
	}
}
