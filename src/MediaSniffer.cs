/*
 * Guesses a media container or audio format from the first bytes of a buffer, and maps each
 * ResourceKind to a description and a MIME type from StringTable. DetectFormat tests signatures in
 * a fixed order and returns the first match. RIFF, EBML and MP4-style data go on to a second step
 * that inspects a tag or brand, and MPEG audio is accepted only if a frame header parses to a
 * plausible length. Only headers and a few tag strings are inspected, so None means no check
 * matched. The tables are read-only and shared, and the methods keep no state.
 */
using System;

public static class MediaSniffer
{
	/// <summary>
	/// Compared against the first 16 bytes; buffers shorter than that never match.
	/// </summary>
	private static readonly byte[] AsfHeaderSignature = new byte[16]
	{
		48, 38, 178, 117, 142, 102, 207, 17, 166, 217,
		0, 170, 0, 98, 206, 108
	};

	/// <summary>
	/// Brands that make ClassifyMp4Data return None even when the box layout matched; compared with
	/// ordinal string equality.
	/// </summary>
	private static readonly string[] ExcludedBrands = new string[]
	{
		StringTable.GetString(2071026637), StringTable.GetString(2071026672), StringTable.GetString(2071026683), StringTable.GetString(2071026670), StringTable.GetString(2071026449), StringTable.GetString(2071026436), StringTable.GetString(2071026447), StringTable.GetString(2071026482), StringTable.GetString(2071026469), StringTable.GetString(2071026472),
		StringTable.GetString(2071026515)
	};

	/// <summary>
	/// Bitrates in kbit/s, indexed by the 4-bit bitrate field; GetMpegFrameLength rejects indexes 0
	/// and 15 before lookup. This table serves layer value 3 of version 3, and the next two serve
	/// layer values 2 and 1.
	/// </summary>
	private static readonly int[] Mp1BitrateTable = new int[16]
	{
		0, 32, 64, 96, 128, 160, 192, 224, 256, 288,
		320, 352, 384, 416, 448, 0
	};

	private static readonly int[] Mp2BitrateTable = new int[16]
	{
		0, 32, 48, 56, 64, 80, 96, 112, 128, 160,
		192, 224, 256, 320, 384, 0
	};

	private static readonly int[] Mp3BitrateTable = new int[16]
	{
		0, 32, 40, 48, 56, 64, 80, 96, 112, 128,
		160, 192, 224, 256, 320, 0
	};

	/// <summary>
	/// Used for versions other than 3: this one for layer value 3, the next for the other layers.
	/// </summary>
	private static readonly int[] Mpeg2BitrateTable = new int[16]
	{
		0, 32, 48, 56, 64, 80, 96, 112, 128, 144,
		160, 176, 192, 224, 256, 0
	};

	private static readonly int[] Mpeg2LowerLayerBitrateTable = new int[16]
	{
		0, 8, 16, 24, 32, 40, 48, 56, 64, 80,
		96, 112, 128, 144, 160, 0
	};

	/// <summary>
	/// Indexed by the 2-bit sample-rate field for version 3, with index 3 rejected before lookup;
	/// the next two tables serve versions 2 and 0.
	/// </summary>
	private static readonly int[] Mpeg1SampleRateTable = new int[4] { 44100, 48000, 32000, 0 };

	private static readonly int[] Mpeg2SampleRateTable = new int[4] { 22050, 24000, 16000, 0 };

	private static readonly int[] Mpeg25SampleRateTable = new int[4] { 11025, 12000, 8000, 0 };

	/// <summary>
	/// Under 4 bytes gives None. The first matching check wins, so a buffer that passes the MPEG
	/// audio check is reported as Mp3 before the RIFF, MP4 and stream checks run.
	/// </summary>
	public static ResourceKind DetectFormat(byte[] data)
	{
		if (data == null || data.Length < 4)
		{
			return ResourceKind.None;
		}
		if (MatchesSignature(data, AsfHeaderSignature))
		{
			return ResourceKind.Asf;
		}
		if (data.Length >= 4 && data[0] == 26 && data[1] == 69 && data[2] == 223 && data[3] == 163)
		{
			return ClassifyEbmlData(data);
		}
		if (data.Length >= 9 && data[0] == 70 && data[1] == 76 && data[2] == 86 && data[3] == 1)
		{
			return ResourceKind.Flv;
		}
		if (data.Length >= 5 && data[0] == 79 && data[1] == 103 && data[2] == 103 && data[3] == 83 && data[4] == 0)
		{
			return ResourceKind.Ogg;
		}
		if (HasId3Tag(data) || HasMpegAudioFrame(data))
		{
			return ResourceKind.Mp3;
		}
		if (data.Length >= 12 && data[0] == 82 && data[1] == 73 && data[2] == 70 && data[3] == 70)
		{
			// The four bytes at offset 8 name the RIFF form; any other form gives None instead of
			// falling through to later checks.
			string tag = GetTag(data, 8);
			if (tag == StringTable.GetString(2071003978))
			{
				return ResourceKind.Wav;
			}
			if (tag == StringTable.GetString(2071004000))
			{
				return ResourceKind.Avi;
			}
			return ResourceKind.None;
		}
		if (LooksLikeMp4(data))
		{
			return ClassifyMp4Data(data);
		}
		if (LooksLikeProgramStream(data))
		{
			return ResourceKind.MpegProgramStream;
		}
		if (LooksLikeTransportStream(data))
		{
			return ResourceKind.MpegTransportStream;
		}
		return ResourceKind.None;
	}

	/// <summary>
	/// Ten kinds return true; Avi, Mp3 and Ogg, which DetectFormat can return, get false, as does
	/// None.
	/// </summary>
	public static bool IsKnownFormat(ResourceKind format)
	{
		switch (format)
		{
		case ResourceKind.Mp4:
		case ResourceKind.M4a:
		case ResourceKind.ThreeGp:
		case ResourceKind.Wav:
		case ResourceKind.Matroska:
		case ResourceKind.WebM:
		case ResourceKind.Asf:
		case ResourceKind.MpegProgramStream:
		case ResourceKind.MpegTransportStream:
		case ResourceKind.Flv:
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// Every kind not listed, including None, gets one shared default text.
	/// </summary>
	public static string GetFormatDescription(ResourceKind format)
	{
		switch (format)
		{
		case ResourceKind.Mp4:
			return StringTable.GetString(2071026502);
		case ResourceKind.M4a:
			return StringTable.GetString(2071026505);
		case ResourceKind.ThreeGp:
			return StringTable.GetString(2071026556);
		case ResourceKind.Wav:
			return StringTable.GetString(2071004029);
		case ResourceKind.Matroska:
			return StringTable.GetString(2071026535);
		case ResourceKind.WebM:
			return StringTable.GetString(2071026538);
		case ResourceKind.Asf:
			return StringTable.GetString(2071028894);
		case ResourceKind.MpegProgramStream:
			return StringTable.GetString(2071028865);
		case ResourceKind.MpegTransportStream:
			return StringTable.GetString(2071028916);
		case ResourceKind.Flv:
			return StringTable.GetString(2071028926);
		case ResourceKind.Avi:
			return StringTable.GetString(2071004011);
		case ResourceKind.Mp3:
			return StringTable.GetString(2071028897);
		case ResourceKind.Ogg:
			return StringTable.GetString(2071028948);
		default:
			return StringTable.GetString(2071064302);
		}
	}

	/// <summary>
	/// Same mapping shape as GetFormatDescription; unlisted kinds share one default string.
	/// </summary>
	public static string GetFormatMimeType(ResourceKind format)
	{
		switch (format)
		{
		case ResourceKind.Mp4:
			return StringTable.GetString(2071028959);
		case ResourceKind.M4a:
			return StringTable.GetString(2071028943);
		case ResourceKind.ThreeGp:
			return StringTable.GetString(2071028965);
		case ResourceKind.Wav:
			return StringTable.GetString(2071026599);
		case ResourceKind.Matroska:
			return StringTable.GetString(2071028757);
		case ResourceKind.WebM:
			return StringTable.GetString(2071028738);
		case ResourceKind.Asf:
			return StringTable.GetString(2071028787);
		case ResourceKind.MpegProgramStream:
			return StringTable.GetString(2071028769);
		case ResourceKind.MpegTransportStream:
			return StringTable.GetString(2071028827);
		case ResourceKind.Flv:
			return StringTable.GetString(2071028863);
		case ResourceKind.Avi:
			return StringTable.GetString(2071028847);
		case ResourceKind.Mp3:
			return StringTable.GetString(2071029144);
		case ResourceKind.Ogg:
			return StringTable.GetString(2071029128);
		default:
			return StringTable.GetString(2071029176);
		}
	}

	/// <summary>
	/// Decodes at most the first 4096 bytes as ASCII and returns WebM if a fixed marker string
	/// occurs anywhere in them, else Matroska; a marker after 4096 bytes is not seen.
	/// </summary>
	private static ResourceKind ClassifyEbmlData(byte[] data)
	{
		int num = Math.Min(data.Length, 4096);
		string header = System.Text.Encoding.ASCII.GetString(data, 0, num);
		if (header.IndexOf(StringTable.GetString(2071029164), StringComparison.Ordinal) >= 0)
		{
			return ResourceKind.WebM;
		}
		return ResourceKind.Matroska;
	}

	/// <summary>
	/// Brands that are not four printable characters, or are on the excluded list, give None. One
	/// exact brand gives M4a, two prefixes give ThreeGp, and anything else gives Mp4.
	/// </summary>
	private static ResourceKind ClassifyMp4Data(byte[] data)
	{
		string brand = GetTag(data, 8);
		if (!LooksLikeStandardTag(brand) || IsExcludedBrand(brand))
		{
			return ResourceKind.None;
		}
		if (brand == StringTable.GetString(2071029207))
		{
			return ResourceKind.M4a;
		}
		if (brand.StartsWith(StringTable.GetString(2071029210), StringComparison.Ordinal) || brand.StartsWith(StringTable.GetString(2071029196), StringComparison.Ordinal))
		{
			return ResourceKind.ThreeGp;
		}
		return ResourceKind.Mp4;
	}

	/// <summary>
	/// Requires at least 12 bytes and a fixed four-byte tag at offset 4. The big-endian value at
	/// offset 0 must be 0, 1 or at least 16, so 2 through 15 fail, as do values read as negative.
	/// </summary>
	private static bool LooksLikeMp4(byte[] data)
	{
		if (data.Length < 12 || data[4] != 102 || data[5] != 116 || data[6] != 121 || data[7] != 112)
		{
			return false;
		}
		int fourCc = GetFourCc(data, 0);
		return fourCc == 0 || fourCc == 1 || fourCc >= 16;
	}

	private static bool IsExcludedBrand(string value)
	{
		for (int i = 0; i < ExcludedBrands.Length; i++)
		{
			if (value == ExcludedBrands[i])
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Accepts only characters from space to tilde. ASCII decoding turns bytes above 127 into '?',
	/// so those pass; only control bytes and 127 fail.
	/// </summary>
	private static bool LooksLikeStandardTag(string value)
	{
		if (value == null || value.Length != 4)
		{
			return false;
		}
		for (int i = 0; i < 4; i++)
		{
			char c = value[i];
			if (c < ' ' || c > '~')
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Needs 8 bytes and a fixed 4-byte start code. Byte 4 must then have its top two bits 01 or
	/// its top four bits 0010, as in 0x44 or 0x21.
	/// </summary>
	private static bool LooksLikeProgramStream(byte[] data)
	{
		if (data.Length < 8 || data[0] != 0 || data[1] != 0 || data[2] != 1 || data[3] != 186)
		{
			return false;
		}
		return ((uint)data[4] & 0xC0u) == 64u || ((uint)data[4] & 0xF0u) == 32u;
	}

	private static bool LooksLikeTransportStream(byte[] data)
	{
		// Tries 188-byte packets, then 204-byte packets, then 192-byte packets whose marker sits 4
		// bytes into each packet.
		return HasRepeatedPacketSignature(data, 0, 188) || HasRepeatedPacketSignature(data, 0, 204) || HasRepeatedPacketSignature(data, 4, 192);
	}

	/// <summary>
	/// Checks for the value 71 at offset, offset+packetSize, offset+2*packetSize and
	/// offset+3*packetSize. With 188-byte packets that needs 752 bytes; with offset 4 and 192-byte
	/// packets, 772.
	/// </summary>
	private static bool HasRepeatedPacketSignature(byte[] data, int offset, int packetSize)
	{
		if (data.Length < offset + packetSize * 4)
		{
			return false;
		}
		for (int i = 0; i < 4; i++)
		{
			if (data[offset + i * packetSize] != 71)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Needs 10 bytes, a fixed 3-byte marker, a version byte of 2, 3 or 4, and byte 5 with its high
	/// bit clear.
	/// </summary>
	private static bool HasId3Tag(byte[] data)
	{
		if (data.Length >= 10 && data[0] == 73 && data[1] == 68 && data[2] == 51)
		{
			if (data[3] == 2 || data[3] == 3 || data[3] == 4)
			{
				return data[5] < 128;
			}
		}
		return false;
	}

	/// <summary>
	/// Frame lengths outside 24 to 4096 fail. If the buffer ends at or before the first frame's
	/// end, it passes when at most 4 bytes short: for a 417-byte frame, 413 bytes pass and 412
	/// fail. Otherwise a second valid header must start right after the first frame.
	/// </summary>
	private static bool HasMpegAudioFrame(byte[] data)
	{
		int frameLength = GetMpegFrameLength(data, 0);
		if (frameLength < 24 || frameLength > 4096)
		{
			return false;
		}
		if (data.Length <= frameLength)
		{
			return data.Length == frameLength || data.Length + 4 >= frameLength;
		}
		return GetMpegFrameLength(data, frameLength) > 0;
	}

	/// <summary>
	/// Returns 0 for anything that is not a valid header at offset, so callers treat 0 as no frame.
	/// </summary>
	private static int GetMpegFrameLength(byte[] data, int offset)
	{
		if (offset < 0 || offset + 4 > data.Length)
		{
			return 0;
		}
		// Sync check: a byte of 255, then a byte with its top three bits set.
		if (data[offset] != 255 || (data[offset + 1] & 0xE0) != 224)
		{
			return 0;
		}
		// Reads version, layer, bitrate index, sample-rate index and padding bit. Version value 1,
		// layer 0, bitrate indexes 0 and 15, and sample-rate index 3 are rejected next.
		int num = (data[offset + 1] >> 3) & 3;
		int num2 = (data[offset + 1] >> 1) & 3;
		int num3 = (data[offset + 2] >> 4) & 0xF;
		int num4 = (data[offset + 2] >> 2) & 3;
		int num5 = (data[offset + 2] >> 1) & 1;
		if (num == 1 || num2 == 0 || num3 == 0 || num3 == 15 || num4 == 3)
		{
			return 0;
		}
		int num6;
		if (num == 3)
		{
			num6 = ((num2 != 3) ? ((num2 != 2) ? Mp3BitrateTable[num3] : Mp2BitrateTable[num3]) : Mp1BitrateTable[num3]);
		}
		else
		{
			num6 = ((num2 != 3) ? Mpeg2LowerLayerBitrateTable[num3] : Mpeg2BitrateTable[num3]);
		}
		if (num6 <= 0)
		{
			return 0;
		}
		int num7 = ((num == 3) ? Mpeg1SampleRateTable[num4] : ((num == 2) ? Mpeg2SampleRateTable[num4] : Mpeg25SampleRateTable[num4]));
		if (num7 == 0)
		{
			return 0;
		}
		// The table bitrate is in kbit/s, so multiplying by 1000 gives bit/s.
		int num8 = num6 * 1000;
		// Layer value 3 counts in 4-byte units: 32 kbit/s at 44100 Hz gives (12*32000/44100 + 0)*4
		// = 8*4 = 32.
		if (num2 == 3)
		{
			return ((12 * num8 / num7) + num5) * 4;
		}
		// Other layers use 144 for version 3 and 72 otherwise, plus padding: version 3, layer
		// value 1, index 9 (128 kbit/s) at 44100 Hz gives 144*128000/44100 = 417.
		return ((num == 3) ? 144 : 72) * num8 / num7 + num5;
	}

	/// <summary>
	/// Compares only the first signature.Length bytes and ignores the rest of the data.
	/// </summary>
	private static bool MatchesSignature(byte[] data, byte[] signature)
	{
		if (data.Length < signature.Length)
		{
			return false;
		}
		for (int i = 0; i < signature.Length; i++)
		{
			if (data[i] != signature[i])
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Decodes four bytes at offset as ASCII; callers make sure at least offset+4 bytes exist,
	/// which is 12 for offset 8.
	/// </summary>
	private static string GetTag(byte[] data, int offset)
	{
		return System.Text.Encoding.ASCII.GetString(data, offset, 4);
	}

	/// <summary>
	/// Big-endian read of four bytes; a first byte of 128 or more gives a negative result.
	/// </summary>
	private static int GetFourCc(byte[] data, int offset)
	{
		return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
	}
}
