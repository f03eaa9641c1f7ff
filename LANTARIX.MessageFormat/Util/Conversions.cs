using System;

namespace LANTARIX.Util
{
	/// <summary>
	/// BCD and hex conversions. A BCD number of n digits takes (n + 1) / 2 bytes and is
	/// right-aligned, so an odd count leaves the first nibble as padding: 123 is 0x01 0x23.
	/// </summary>
	public static class Conversions
	{
		private const string HexDigits = "0123456789ABCDEF";

		/// <summary>
		/// Reads the last <paramref name="digits"/> nibbles of the (digits + 1) / 2 bytes at offset
		/// as characters.
		/// </summary>
		public static string BcdToAsc(byte[] src, int offset, int digits)
		{
			char[] result = new char[digits];
			int skip = digits % 2;
			for (int i = 0; i < digits; i++)
			{
				int nibble = i + skip;
				byte b = src[offset + nibble / 2];
				result[i] = HexDigits[nibble % 2 == 0 ? b >> 4 : b & 0x0F];
			}
			return new string(result);
		}

		/// <summary>
		/// Reads every nibble of <paramref name="length"/> bytes at offset as one decimal number.
		/// </summary>
		public static long BcdToBin(byte[] src, int offset, int length)
		{
			long result = 0;
			for (int i = 0; i < length; i++)
			{
				byte b = src[offset + i];
				result = result * 100 + (b >> 4) * 10 + (b & 0x0F);
			}
			return result;
		}

		/// <summary>
		/// Writes the number as <paramref name="digits"/> BCD digits into (digits + 1) / 2 bytes at
		/// offset. Higher digits beyond that count are dropped.
		/// </summary>
		public static void BinToBcd(long number, byte[] dest, int offset, int digits)
		{
			for (int pos = offset + (digits + 1) / 2 - 1; pos >= offset; pos--)
			{
				int low = (int)(number % 10);
				number /= 10;
				int high = (int)(number % 10);
				number /= 10;
				dest[pos] = (byte)(high << 4 | low);
			}
		}

		/// <summary>
		/// Writes each pair of hex characters as one byte into dest from offset.
		/// </summary>
		public static void HexStringToByteArray(string hex, byte[] dest, int offset)
		{
			for (int i = 0; i + 1 < hex.Length; i += 2)
				dest[offset + i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
		}

		/// <summary>
		/// Gives the bytes as upper-case hex, two characters each; false when the range lies outside
		/// src.
		/// </summary>
		public static bool ByteArrayToHexString(byte[] src, int offset, int length, out string hex)
		{
			hex = string.Empty;
			if (src == null || offset < 0 || length < 0 || offset + length > src.Length)
				return false;
			hex = Convert.ToHexString(src, offset, length);
			return true;
		}
	}
}
