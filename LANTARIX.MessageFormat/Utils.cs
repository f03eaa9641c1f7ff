namespace LANTARIX.MessageFormat
{
	using System;
	using System.Text.RegularExpressions;
	using System.Text;
	using System.IO;
    using LANTARIX.Util;

	public class Utils
	{
		#region Constructor
		
		public Utils()
		{
		}
		#endregion

		/// <summary>
		/// Convert a byte array to string
		/// </summary>
		/// <param name="buf">buffer</param>
		/// <param name="offset">the offset of the start portion of the byte array</param>
		/// <param name="length">the length of the byte array</param>
		/// <returns>the converted string</returns>
		public static string ByteArrayToString(byte[] buf, int offset, int length)
		{
			// Each byte becomes the char with the same code (0–255). No text encoding is applied.
			StringBuilder res = new StringBuilder(length);
			for (int i = 0; i < length; i++)
				res.Append((char)buf[i + offset]);

			return res.ToString();
		}

		#region Public Static Methods

		/// <summary>
		/// When ensuring that 1 byte exists for every 2 digits this method can be used.
		/// </summary>
		/// <param name="number">The number.</param>
		/// <param name="msg">The MSG.</param>
		/// <param name="bcd_digits">The BCD digits.</param>
		public static void BinToBcd(long number, MessageData msg, int bcd_digits)
		{
			BinToBcd(number,msg, msg.Length, bcd_digits);
		}
		
		/// <summary>
		/// When exact length of BCD digits must be used.
		/// </summary>
		/// <param name="number">The number.</param>
		/// <param name="msg">The MSG.</param>
		/// <param name="offset">The offset.</param>
		/// <param name="bcd_digits">The BCD digits.</param>
		public static void BinToBcd(long number, MessageData msg, int offset, int bcd_digits)
		{
			int i = 0;
			// Bytes needed for the digits, rounded up. Example: 5 digits need 3 bytes.
			int size = bcd_digits/2 + (bcd_digits%2);
			int pos = offset + size - 1;
			long divisor = 1;
			byte c;
			// True only when offset equals msg.Length. Zero bytes are appended only when writing
			// at the end, so any other offset must already have size bytes present.
			if ((pos+1) == msg.Length + size)
				for (i = 0; i < size; i++)
					msg.Append((byte)0x00);

			// Each pass writes two digits into one byte, working from the last byte backwards.
			// Higher digits beyond bcd_digits are dropped. Example: 1234 with 4 digits gives 0x12
			// 0x34, and 123 with 3 digits gives 0x01 0x23.
			for (i=0; i < bcd_digits; i++)
			{
                c = (byte)((number / divisor) % 10);
				msg.Set(c,pos);
                divisor *= 10;
				i++;
				if (i < bcd_digits)
					c += (byte)((number / divisor) % 10 * 16);
				msg.Set(c, pos--);
                divisor *= 10;
			}
			msg.IsBCD = true;
			msg.BCDLength = bcd_digits;
		}

		/// <summary>
		/// Converts the BCD to ASC.
		/// </summary>
		/// <param name="Source">The source.</param>
		/// <returns></returns>
		public static string BcdToAsc(MessageData Source)
		{
			return LANTARIX.Util.Conversions.BcdToAsc(Source.RawData, 0, Source.BCDLength);
		}

		/// <summary>
		/// Convert an ASCII hex string to a BCD array.
		/// </summary>
		/// <param name="Source">The string to convert.</param>
		/// <param name="Dest">[out] The MessageData object to set BCD array to.</param>
		/// <param name="PadLeft">if true, pads left. By adding a zero to an odd length number.</param>
		public static void AscToBcd(string Source, MessageData Dest, bool PadLeft)
		{
			int i = 0;
			byte val;
			int bcd_length = Source.Length/2 + (Source.Length % 2);
			// Dest grows to bcd_length bytes when it is shorter than Source. Writing always starts
			// at byte 0.
			if ( (i + Source.Length) > Dest.Length)
				for (int k = (Dest.Length - i); k < bcd_length; k++)
					Dest.Append((byte) 0);

			Dest.IsBCD = true;
			// Records the digit count before any left pad is added.
			Dest.BCDLength = Source.Length;
			// With PadLeft, "123" becomes 0x01 0x23. Without it, the last nibble is F, giving 0x12
			// 0x3F.
			if (PadLeft && (Source.Length % 2 == 1))
				Source = "0" + Source;

			int j = 0;
			while (j < Source.Length)
			{
				// Each character is taken as its code minus '0', so only 0–9 give a single nibble.
				val = (byte) (((byte)Source[j++] - 0x30) * 16);
				if (j < Source.Length)
					val = (byte) (val + ((byte)Source[j++] - 0x30));
				else
					val = (byte) (val + 0x0f);
				Dest.Set(val, i++);
			}
		}

		/// <summary>
		/// Convert an ASCII hex string to a BCD array.
		/// </summary>
		/// <param name="Source">The string to convert.</param>
		/// <param name="Dest">[out] The MessageData object to set BCD array to.</param>
		public static void AscToBcd(string Source, MessageData Dest)
		{
			Utils.AscToBcd(Source, Dest, true);
		}

		/// <summary>
		/// Ascs to bin.
		/// </summary>
		/// <param name="hexString">The hex string.</param>
		/// <param name="offset">The offset.</param>
		/// <param name="length">The length.</param>
		/// <param name="msg">The MSG.</param>
		public static void AscToBin(string hexString, int offset, int length, MessageData msg)
		{
			// length counts hex characters, at two per byte.
			for (int idx=offset; idx < length + offset; idx+=2)
				msg.Append(Byte.Parse(hexString.Substring(idx,2), System.Globalization.NumberStyles.HexNumber));
		}

		/// <summary>
		/// Encode the specified content.  Turns MessageData fields to a visual presentation.
		/// </summary>
		/// <param name="content">The content.</param>
		/// <param name="length">The length.</param>
		/// <returns></returns>
        public static string Encode(byte[] content, int length)
        {
            // Assume each byte will turn into a escape character and a two hex characters
            StringBuilder str = new StringBuilder(length * 4);
            int bytechar = 0;
            for (int i = 0; i < length; i++)
            {
                bytechar = content[i];
                if (bytechar >= 0)
                {
                    // Char.IsControl is true for 0x00–0x1F and 0x7F–0x9F. Together with the test
                    // above 128, every byte from 0x7F up is written as '\' plus two lowercase hex
                    // digits. Example: 0x0A becomes "\0a".
                    if (Char.IsControl((char)bytechar) || bytechar > 128)
                    {
                        str.Append("\\" + bytechar.ToString("x2"));
                    }
                    else
                    {
                        str.Append((char)bytechar);
                    }
                }
            }
            return str.ToString();
        }

		/// <summary>
		/// Hexes the decode. To MessageData.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <returns></returns>
		public static MessageData HexDecode(string message)
		{
			MessageData msg = new MessageData();
			for (int i=0; i < message.Length;  i+= 2)
				msg.Append(Byte.Parse(message.Substring(i, 2), System.Globalization.NumberStyles.HexNumber));

			return msg;
		}

		/// <summary>
		/// Decodes the specified message. To MessageData.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <returns></returns>
		public static MessageData Decode(string message)
		{
			MessageData msg = new MessageData();
			for (int i = 0; i < message.Length; i++)
			{
				// A backslash with two more characters, not another backslash, starts a
				// two-hex-digit escape. The loop increment together with i+=2 skips past it.
				if (message[i] == '\\' && i + 2 < message.Length && message[i+1] != '\\')
				{
					msg.Append(Byte.Parse(message.Substring(i+1, 2), System.Globalization.NumberStyles.HexNumber));
					i+=2;
				}
				else
				{
					msg.Append(message[i].ToString());
				}
			}

			return msg;
		}

        /// <summary>
		/// Used to display a Hex representation of a buffer
		/// </summary>
		/// <param name="content">Content to display</param>
		/// <param name="length">Number of bytes to include</param>
		/// <param name="addSpace">Add spaces between characters if true</param>
		/// <returns>String with Hex representaion of content</returns>
		public static string HexEncode(byte[] content, int length, bool addSpace)
		{
			// Assume each byte will turn into two hex characters
			StringBuilder str = new StringBuilder(length * 2);
			int bytechar = 0;
			for (int i = 0; i < length; i++)
			{
				bytechar = content[i];
				if (bytechar >= 0)
				{
					// With addSpace, a space also follows the last byte.
					str.Append(bytechar.ToString("X2") + (addSpace ? " " : ""));
				}
			}

			return str.ToString();
		}

		/// <summary>
		/// Encode the specified content.  Turns MessageData fields to a visual presentation
		/// </summary>
		/// <param name="content">The content.</param>
		/// <returns></returns>
		public static string Encode(System.IO.Stream content)
		{
			// Assume each byte will turn into a escape character and a two hex characters
			StringBuilder str = new StringBuilder((int)content.Length * 4);
			int bytechar = 0;
			do
			{
				bytechar = content.ReadByte();
				if (bytechar >= 0)
				{
					// Only control characters are escaped, so unlike the array overload, bytes
					// 0xA0–0xFF are written as characters.
					if (Char.IsControl((char)bytechar))
					{
						str.Append("\\" + bytechar.ToString("x2"));
					}
					else
					{
						str.Append((char)bytechar);
					}
				}
			} while (bytechar != -1);
			// Reading starts at the current position, but the stream is always rewound to 0. It
			// must be seekable.
			content.Position = 0;
			return str.ToString();
		}

		/// <summary>
		/// Encode the specified content using a Hex representation
		/// </summary>
		/// <param name="content">Content to display</param>
		/// <param name="addSpace">Add spaces between characters if true</param>
		/// <returns>String containing Hex representation of content</returns>
		public static string HexEncode(System.IO.Stream content, bool addSpace)
		{
			// Assume each byte will turn into two hex characters
			StringBuilder str = new StringBuilder((int)content.Length);
			int bytechar = 0;
			do
			{
				bytechar = content.ReadByte();
				if (bytechar >= 0)
				{
					str.Append(bytechar.ToString("X2") + (addSpace ? " " : ""));
				}
			} while (bytechar != -1);
			content.Position = 0;
			return str.ToString();
		}

		/// <summary>
		/// Encode the specified content using a Hex representation
		/// </summary>
		/// <param name="content">Content to display</param>
		/// <returns>String containing Hex representation of content</returns>
		public static string HexEncode(System.IO.Stream content)
		{
			return Utils.HexEncode(content, true);
		}

		public static UInt32[] ByteTo32IntArray(byte[] arrayIn)
		{
			// Packs big-endian, four bytes per value. A short final group is left-aligned.
			// Example: 01 02 03 04 05 gives 0x01020304, 0x05000000.
			UInt32[] arrayOut = new UInt32[(arrayIn.Length / 4) + ((arrayIn.Length % 4) > 0 ? 1 : 0)];
			int pos = 0;
			int byteCount = 4;
			
			for (int i = 0; i < arrayIn.Length; )
			{
				arrayOut[pos] = 0;
				if (i + byteCount > arrayIn.Length)
				{ // possibly less than 4 bytes left
					byteCount = arrayIn.Length - i;
				}

				for (int j = 0; j < byteCount; j++)
				{
					UInt32 tmp = arrayIn[i + j];
					tmp <<= (8 * (3 - j));
					arrayOut[pos] += tmp;
				}
				pos++;
				i += byteCount;
			}
			return arrayOut;
		}

		public static byte[] ByteFrom32IntArray(UInt32[] arrayIn)
		{
			// The output is always a multiple of 4 bytes, so padding added by ByteTo32IntArray
			// survives a round trip.
			int byteCount = arrayIn.Length * 4;
            byte[] arrayOut = new byte[byteCount];

			for (int i = 0; i < arrayIn.Length; i++)
			{
				arrayOut[i * 4 + 3] = (byte)(arrayIn[i] & 0xff);
				arrayOut[i * 4 + 2] = (byte)((arrayIn[i] >> 8) & 0xff);
				arrayOut[i * 4 + 1] = (byte)((arrayIn[i] >> 16) & 0xff);
				arrayOut[i * 4] = (byte)((arrayIn[i] >> 24) & 0xff);
			}

			return arrayOut;
		}

		public char[] ToCharArray(byte[] bytes)
		{
			if (bytes == null)
			{
				return null;
			}

			char[] charArr = new char[bytes.Length];

			for (int i = 0; i < bytes.Length; i++)
				charArr[i] = (char) bytes[i];

			return charArr;
		}

		public char[] ToCharArray(byte[] bytes, int offset)
		{
			if (bytes == null)
			{
				return null;
			}

			// Returns the bytes from offset to the end. An offset past the end gives an empty
			// array.
			char[] charArr = new char[Math.Max(0, bytes.Length - Math.Max(0, offset))];

			for (int i = 0; i < charArr.Length; i++)
				charArr[i] = (char) bytes[offset + i];

			return charArr;
		}

		public char[] ToCharArray(byte[] bytes, int offset, int length)
		{
			if (bytes == null)
			{
				return null;
			}

			char[] charArr = new char[length];

			for (int i = 0; i < length; i++)
				charArr[i] = (char) bytes[offset + i];

			return charArr;
		}

		/// <summary>
		/// Reflected CRC-16 with polynomial 0x1021 (0x8408 bit-reversed), initial value 0xFFFF and
		/// a final complement. A len of 0 returns 0.
		/// </summary>
		public static ushort GenCRC(string buf, int len)
		{
			ushort k;
			ushort w;
			ushort c;

			//
			// Initialize CRC
			//   Start off with a 1's complement of all 0xff to initialize
			//
			ushort crc = 0xffff;

			if (len == 0)
				return (ushort) ~crc;

			w=0;
			do
			{
				//
				// Grab next character
				//
				k = 0;
				// Only the low 8 bits of each char are used.
				c = (ushort)(0xff & buf[w++]);
				//
				// Main body: if the least significant bit of CURRENT_REMAINDER xor 
				//            least significant bit of C is set, Then a) shift the
				//            newly calculated CURRENT_REMAINDER right logically by 1.
				//            b) XOR it with the magic generator polynomial 1021H 
				//            (10001000000100001) Else a) shift the newly calculated
				//            CURRENT_REMAINDER right logically by 1 (dividing it by
				//            2) b) no xors.
				//
				while (k < 8)
				{
					if (((crc & 0x1) ^ (c & 0x1)) == 1)
					{
						crc = (ushort)((crc >> 1) ^ 0x8408); 
					}
					else
					{
						crc = (ushort) (crc >> 1);
					}
					k++;
					c = (ushort)(c >> 1);
				}
			}
			while (--len != 0);
			crc = (ushort) ~crc;
			c = crc;
			// Swaps the two bytes. Example: 0x1234 becomes 0x3412.
			crc = (ushort) ((crc << 8) | ((c >> 8) & 0xff));

			return crc;
		}

		public static bool[] ToBoolArray(byte[] bytes)
		{
			bool[] bools = new bool[bytes.Length];

			for (int i = 0; i < bytes.Length; i++)
			{
				// Any non-zero byte is true.
				bools[i] = bytes[i] > 0;
			}

			return bools;
		}

		public static bool[] ToBoolArray(string bytes)
		{
			bool[] bools = new bool[bytes.Length];

			for (int i = 0; i < bytes.Length; i++)
			{
				// Only '1' is true; every other character is false.
				bools[i] = bytes[i] == '1';
			}

			return bools;
		}

		/// <summary>
		/// Computes the check digit for a number that does not yet have one, doubling from the
		/// rightmost digit. Example: "7992739871" gives 3. Non-digit characters throw.
		/// </summary>
		public static byte CalculateLuhnDigit(string Value)
		{
			int sum = 0;
			bool doubleDigit = true;
			for (int i = Value.Length - 1; i >= 0; i--)
			{
				if (doubleDigit)
				{
					int digit = Convert.ToByte(Value.Substring(i, 1)) * 2;
					if (digit > 9)
					{
						// Subtracting 9 equals summing the digits of the product. Example: 7×2=14
						// gives 5.
						digit -= 9;
					}
					sum += digit;
				}
				else
				{
					sum += Convert.ToInt32(Value.Substring(i, 1));
				}
				doubleDigit = !doubleDigit;
			}
			if ((sum % 10) == 0)
			{
				return 0;
			}
			return Convert.ToByte(10 - (sum % 10));
		}

		/// <summary>
		/// Removes hex character references (&amp;#x...;) whose code points the given XML version
		/// does not allow. Raw characters are left alone. Only "1.0" and "1.1" are accepted;
		/// anything else throws.
		/// </summary>
		public static string CleanInvalidXmlChars(string Xml, string XMLVersion)
		{
			string pattern = string.Empty;
			switch (XMLVersion)
			{
				case "1.0":
					pattern = "&#x((10?|[2-F])FFF[EF]|FDD[0-9A-F]|7F|8[0-46-9A-F]|9[0-9A-F]|0);";
					break;
				case "1.1":
					pattern = "&#x((10?|[2-F])FFF[EF]|FDD[0-9A-F]|[19][0-9A-F]|7F|8[0-46-9A-F]|0?[1-8BCEF]|0);";
					break;
				default:
					throw new Exception("Error: Invalid XML Version!");
			}

			Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);
			if (regex.IsMatch(Xml))
			{
				Xml = regex.Replace(Xml, string.Empty);
			}
			return Xml;
		}
		#endregion
	}
}
