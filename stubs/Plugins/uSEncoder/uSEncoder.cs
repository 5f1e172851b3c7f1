// Stand-in for the uSEncoder library (USEncoder: Shift_JIS <-> Unicode conversion and text width; library not
// available here). It hands on to .NET's Shift_JIS encoding: the `table` fields that the project declares in
// its halves of the partial ToSJIS and ToUnicode classes are filled from it on first use. Compiled into
// Assembly-CSharp (see src/Assembly-CSharp.csproj) because those classes are partial there.
using System;
using System.Collections.Generic;
using System.Text;

namespace USEncoder
{
	public static class ToEncoding
	{
		// skip: a character (byte) that Shift_JIS cannot hold (read) is left out; otherwise it is an ArgumentException.
		public static byte[] ToSJIS(string text, bool replace) { return global::USEncoder.ToSJIS.Convert(text, replace); }
		public static string ToUnicode(byte[] bytes, bool replace) { return global::USEncoder.ToUnicode.Convert(bytes, replace); }

		internal static Encoding ShiftJis(EncoderFallback encoderFallback, DecoderFallback decoderFallback)
		{
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			return Encoding.GetEncoding("shift_jis", encoderFallback, decoderFallback);
		}
	}

	// Text width in Shift_JIS bytes: half-width characters count 1, full-width (and unknown) ones 2.
	public static class TextUtil
	{
		public static int len(string text)
		{
			int width = 0;
			foreach (char c in text ?? string.Empty) width += global::USEncoder.ToSJIS.Width(c);
			return width;
		}

		// Cuts the text to at most maxWidth and adds the suffix when it was longer.
		public static string trim(string text, int maxWidth, string suffix)
		{
			if (len(text) <= maxWidth) return text;
			int width = 0, count = 0;
			while (count < text.Length && width + global::USEncoder.ToSJIS.Width(text[count]) <= maxWidth)
			{
				width += global::USEncoder.ToSJIS.Width(text[count]);
				count++;
			}
			return text.Substring(0, count) + suffix;
		}
	}

	// table: UTF-16 character -> Shift_JIS code (one byte, or lead byte * 256 + trail byte); 0 = none.
	public partial class ToSJIS
	{
		static ushort[] Table()
		{
			if (table != null) return table;
			var sjis = ToEncoding.ShiftJis(new EncoderReplacementFallback(string.Empty), DecoderFallback.ReplacementFallback);
			table = new ushort[0x10000];
			for (int c = 1; c < 0x10000; c++)
			{
				if (c >= 0xD800 && c <= 0xDFFF) continue;
				byte[] b = sjis.GetBytes(((char)c).ToString());
				if (b.Length == 1) table[c] = b[0];
				else if (b.Length == 2) table[c] = (ushort)(b[0] << 8 | b[1]);
			}
			return table;
		}

		internal static int Width(char c)
		{
			int code = Table()[c];
			return (code > 0xFF || (code == 0 && c != 0)) ? 2 : 1;
		}

		internal static byte[] Convert(string text, bool replace)
		{
			var t = Table();
			var bytes = new List<byte>(text.Length * 2);
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				int code = t[c];
				if (code == 0 && c != 0)
				{
					if (!replace) throw new ArgumentException("character U+" + ((int)c).ToString("X4") + " at " + i + " has no Shift_JIS code");
					continue;
				}
				if (code > 0xFF) bytes.Add((byte)(code >> 8));
				bytes.Add((byte)code);
			}
			return bytes.ToArray();
		}
	}

	// table: Shift_JIS code (one byte, or lead byte * 256 + trail byte) -> UTF-16 character; 0 = none.
	public partial class ToUnicode
	{
		static ushort[] Table()
		{
			if (table != null) return table;
			var sjis = ToEncoding.ShiftJis(EncoderFallback.ReplacementFallback, new DecoderReplacementFallback(string.Empty));
			table = new ushort[0x10000];
			for (int b = 1; b < 0x100; b++)
			{
				string s = sjis.GetString(new[] { (byte)b });
				if (s.Length == 1) table[b] = s[0];
			}
			for (int lead = 0x81; lead <= 0xFC; lead++)
			{
				if (table[lead] != 0) continue; // a character by itself, not a lead byte
				for (int trail = 0x40; trail <= 0xFC; trail++)
				{
					string s = sjis.GetString(new[] { (byte)lead, (byte)trail });
					if (s.Length == 1 && s[0] != table[trail]) table[lead << 8 | trail] = s[0];
				}
			}
			return table;
		}

		internal static string Convert(byte[] bytes, bool replace)
		{
			var t = Table();
			var sb = new StringBuilder(bytes.Length);
			for (int i = 0; i < bytes.Length; i++)
			{
				int b = bytes[i];
				if (b >= 0x81 && i + 1 < bytes.Length && t[b << 8 | bytes[i + 1]] != 0) sb.Append((char)t[b << 8 | bytes[++i]]);
				else if (b == 0 || t[b] != 0) sb.Append((char)t[b]);
				else if (!replace) throw new ArgumentException("byte 0x" + b.ToString("X2") + " at " + i + " is not Shift_JIS");
			}
			return sb.ToString();
		}
	}
}
