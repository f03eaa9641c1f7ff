/*
 * Holds one field of an AS2805 message as a MessageData buffer and converts it between three
 * forms. Parse reads the packed wire form and Build writes it; ParseASCII reads the ASCII text
 * form and BuildASCII writes it; the Data setter takes typed values and the explicit casts read
 * them back. The format string picks a length prefix of two to five digits (LLVAR to LLLLLVAR), or
 * otherwise a fixed maxWidth. The attribute picks how the body is stored. Parse stores Numeric and
 * TrackX bodies as digits packed two per byte, with BCDLength holding the digit count, and copies
 * AlphaNumeric and Bits bodies byte for byte.
 */
using System;
using LANTARIX.Util;

namespace LANTARIX.MessageFormat
{
	/// <summary>
	/// A field is absent until a parse method or the Data setter assigns data, and IsNull reports
	/// that. The build methods and most casts read data, so it must be set before they are called.
	/// </summary>
	public class AS2805Field
	{
		/// <summary>
		/// Units of maxWidth depend on the attribute. Bits counts bits, so it takes maxWidth/8
		/// bytes. Numeric and TrackX count digits, packed two per byte. AlphaNumeric counts bytes.
		/// </summary>
		public enum FieldAttributeType
		{
			Bits,
			Numeric,
			TrackX,
			AlphaNumeric
		};

		/// <summary>
		/// The field's value; null means the field is not present.
		/// </summary>
		MessageData data;
		/// <summary>
		/// A length-prefix name (LLVAR to LLLLLVAR), an empty string for fixed width, or, on the
		/// DateTime paths, the pattern given to ToString and ParseExact.
		/// </summary>
		string format;
		FieldAttributeType attribute;
		/// <summary>
		/// The fixed width of the field, or the upper bound that the Data setter checks on prefixed
		/// fields. A value of 0 leaves prefixed fields unbounded.
		/// </summary>
		int maxWidth;
		int fieldNumber;
		/// <summary>
		/// When true, Parse and Build read and write AlphaNumeric length prefixes as ASCII digit
		/// text instead of packed digits.
		/// </summary>
		bool asciiLength;
		bool isBCD;

		public AS2805Field()
		{
		}

		public AS2805Field(int aFieldNumber, string theFormat, FieldAttributeType theAttribute, int theMaxWidth)
		{
			fieldNumber = aFieldNumber;
			format = theFormat;
			attribute = theAttribute;
			maxWidth = theMaxWidth;
			data = null;
			asciiLength = false;
			// Here isBCD follows the attribute and is true only for Numeric fields.
			isBCD = theAttribute == FieldAttributeType.Numeric;
		}

		public AS2805Field(int aFieldNumber, string theFormat, FieldAttributeType theAttribute, int theMaxWidth, bool asciiLength)
		{
			fieldNumber = aFieldNumber;
			format = theFormat;
			attribute = theAttribute;
			maxWidth = theMaxWidth;
			data = null;
			this.asciiLength = asciiLength;
		}

		/// <summary>
		/// Wraps the text in the prefix that ParseASCII(MessageData, ref int) expects, then parses
		/// it from position 0, so both entry points share one parser. Example: LLVAR AlphaNumeric
		/// "ABC" becomes "03ABC"; the parser reads 03, takes three bytes, and pos ends at 5.
		/// </summary>
		public void ParseASCII(string message)
		{
			int pos = 0;

			MessageData md = null;
			if (attribute == FieldAttributeType.TrackX)
			{
				// TrackX gets a two-digit prefix whatever format says, because the TrackX parser
				// reads exactly two length digits.
				md = new MessageData(message.Length+2);
				md.Append(message.Length.ToString("00"));
				md.Append(message);
			}
			else if (attribute == FieldAttributeType.Bits)
			{
				throw (new Exception("ParseASCII for Bits field not supported."));
			}
			else
			{
				string l = "";
				if (format == "LLVAR")
				{
					md = new MessageData(message.Length+2);
					l = message.Length.ToString("00");
				}
				else if (format == "LLLVAR")
				{
					md = new MessageData(message.Length+3);
					l = message.Length.ToString("000");
				}
				else if (format == "LLLLVAR")
				{
					md = new MessageData(message.Length+4);
					l = message.Length.ToString("0000");
				}
				else if (format == "LLLLLVAR")
				{
					md = new MessageData(message.Length+5);
					l = message.Length.ToString("00000");
				}
				else
				{
					// Fixed-width fields get no prefix. l stays empty, so the Append below adds
					// nothing.
					md = new MessageData(maxWidth);
				}
				md.Append(l);
				md.Append(message);
			}

			ParseASCII(md, ref pos);
		}
		
		/// <summary>
		/// Reads one field of ASCII text at pos and moves pos past it, so passing the same pos lets
		/// a caller read successive fields from one buffer. Prefix digits go through Int32.Parse,
		/// which throws on non-digit text.
		/// </summary>
		public void ParseASCII(MessageData message, ref int pos)
		{
			if (attribute == FieldAttributeType.AlphaNumeric)
			{
				if (format == "LLVAR")
				{
					// get ASCII length
					int l = Int32.Parse(message.ToString(pos, 2));
					pos += 2;

					// get field data
					CheckLength(message, pos, l);
					data = new MessageData(message, pos, l);
					pos += l;
				}
				else if (format == "LLLVAR")
				{
					// get ASCII length
					int l = Int32.Parse(message.ToString(pos, 3));
					pos += 3;

					// get field data
					CheckLength(message, pos, l);
					data = new MessageData(message, pos, l);
					pos += l;
				}
				else if (format == "LLLLVAR")
				{
					// get ASCII length
					int l = Int32.Parse(message.ToString(pos, 4));
					pos += 4;

					// get field data
					CheckLength(message, pos, l);
					data = new MessageData(message, pos, l);
					pos += l;
				}
				else if (format == "LLLLLVAR")
				{
					// get ASCII length
					int l = Int32.Parse(message.ToString(pos, 5));
					pos += 5;

					// get field data
					CheckLength(message, pos, l);
					data = new MessageData(message, pos, l);
					pos += l;
				}
				else
				{
					// Fixed width takes exactly maxWidth bytes.
					data = new MessageData(message, pos, maxWidth);
					pos += maxWidth;
				}
			}
			else if (attribute == FieldAttributeType.Numeric)
			{
				// Here l counts digit characters; a fixed field uses maxWidth digits.
				int l = maxWidth;
				if (format == "LLVAR")
				{
					// get ASCII length
					l = Int32.Parse(message.ToString(pos, 2));
					pos += 2;
				}
				else if (format == "LLLVAR")
				{
					// get ASCII length
					l = Int32.Parse(message.ToString(pos, 3));
					pos += 3;
				}
				else if (format == "LLLLVAR")
				{
					// get ASCII length
					l = Int32.Parse(message.ToString(pos, 4));
					pos += 4;
				}
				else if (format == "LLLLLVAR")
				{
					// get ASCII length
					l = Int32.Parse(message.ToString(pos, 5));
					pos += 5;
				}

				// get field data
				if (format == "LLVAR" ||
					format == "LLLVAR" ||
					format == "LLLLVAR" ||
					format == "LLLLLVAR")
					CheckLength(message, pos, l);
				// Digits are packed two per byte, rounding up. For l = 5 the buffer is 2 + 1 = 3
				// bytes, while pos still moves past 5 text characters.
				data = new MessageData((l/2)+(l%2));
				Utils.AscToBcd(message.ToString(pos, l), data);
				pos += l;
			}
			else if (attribute == FieldAttributeType.Bits)
			{
				// For Bits, maxWidth is a bit count, so a 64-bit field takes 8 bytes.
				data = new MessageData(message, pos, maxWidth/8);
				pos += maxWidth/8;
			}
			else if (attribute == FieldAttributeType.TrackX)
			{
				// get ASCII length
				int l = Int32.Parse(message.ToString(pos, 2));
				pos += 2;

				// get field data: l characters of text, packed two per byte
				CheckLength(message, pos, l);
				data = new MessageData((l/2)+(l%2));
				Utils.AscToBcd(message.ToString(pos, l), data, false);
				pos += l;
			}
			else
			{
				throw (new Exception("Cannot parse this field type."));
			}
		}

		/// <summary>
		/// Reads one field of the packed wire form at pos and moves pos past it. AlphaNumeric
		/// prefixes are ASCII digits when asciiLength is set. Otherwise prefixes are packed and
		/// take 1 byte for LLVAR, 2 for LLLVAR and LLLLVAR, and 3 for LLLLLVAR, as the pos steps
		/// show.
		/// </summary>
		public void Parse(MessageData message, ref int pos)
		{
			if (attribute == FieldAttributeType.AlphaNumeric)
			{
				int l = maxWidth;
				if (format == "LLVAR")
				{
					// get length
					if (asciiLength)
					{
						l = Int32.Parse(message.ToString(pos, 2));
						pos += 2;
					}
					else
					{
						l = (int)Conversions.BcdToBin(message.RawData, pos, 1);
						pos += 1;
					}
				}
				else if (format == "LLLVAR")
				{
					// get length
					if (asciiLength)
					{
						l = Int32.Parse(message.ToString(pos, 3));
						pos += 3;
					}
					else
					{
						l = (int)Conversions.BcdToBin(message.RawData, pos, 2);
						pos += 2;
					}
				}
				else if (format == "LLLLVAR")
				{
					// get length
					if (asciiLength)
					{
						l = Int32.Parse(message.ToString(pos, 4));
						pos += 4;
					}
					else
					{
						l = (int)Conversions.BcdToBin(message.RawData, pos, 2);
						pos += 2;
					}
				}
				else if (format == "LLLLLVAR")
				{
					// get length
					if (asciiLength)
					{
						l = Int32.Parse(message.ToString(pos, 5));
						pos += 5;
					}
					else
					{
						l = (int)Conversions.BcdToBin(message.RawData, pos, 3);
						pos += 3;
					}
				}

				// get field data
				CheckLength(message, pos, l);
				// The AlphaNumeric body is copied byte for byte, so l is a byte count whether it
				// comes from the prefix or from maxWidth.
				data = new MessageData(message, pos, l);
				pos += l;
			}
			else if (attribute == FieldAttributeType.Numeric)
			{
				// For Numeric, l is a digit count, and the body takes (l/2)+(l%2) bytes.
				int l = maxWidth;
				if (format == "LLVAR")
				{
					// get length
					l = (int)Conversions.BcdToBin(message.RawData, pos, 1);
					pos += 1;
				}
				else if (format == "LLLVAR")
				{
					// get length
					l = (int)Conversions.BcdToBin(message.RawData, pos, 2);
					pos += 2;
				}
				else if (format == "LLLLVAR")
				{
					// get length
					l = (int)Conversions.BcdToBin(message.RawData, pos, 2);
					pos += 2;
				}
				else if (format == "LLLLLVAR")
				{
					// get length
					l = (int)Conversions.BcdToBin(message.RawData, pos, 3);
					pos += 3;
				}

				// get field data
				CheckLength(message, pos, (l/2)+(l%2));
				data = new MessageData(message, pos, (l/2)+(l%2));
				// IsBCD and BCDLength keep the digit count with the bytes, so later output can
				// give exactly l digits. For l = 3 that is three digits from a 2-byte body.
				data.IsBCD = true;
				data.BCDLength = l;
				pos += (l/2)+(l%2);
			}
			else if (attribute == FieldAttributeType.Bits)
			{
				data = new MessageData(message, pos, maxWidth/8);
				pos += maxWidth/8;
			}
			else if (attribute == FieldAttributeType.TrackX)
			{
				// get length
				int l = (int)Conversions.BcdToBin(message.RawData, pos, 1);
				pos += 1;

				// get field data
				CheckLength(message, pos, (l/2)+(l%2));
				data = new MessageData(message, pos, (l/2)+(l%2));
				data.IsBCD = true;
				data.BCDLength = l;
				pos += (l/2)+(l%2);
			}
			else
			{
				throw (new Exception("Cannot parse this field type."));
			}
		}

		/// <summary>
		/// Builds the ASCII form into a scratch buffer, 2048 bytes by default, and returns it with
		/// its length prefix stripped. For TrackX the two prefix digits are dropped and any 'D' is
		/// shown as '='.
		/// </summary>
		public string BuildASCII()
		{
			string strMessage = "";
			MessageData md = new MessageData();
			BuildASCII(md);

			if (attribute == FieldAttributeType.TrackX)
			{
				strMessage = md.ToString(2).Replace('D', '=');
			}
			else if (attribute == FieldAttributeType.Bits)
			{
				throw (new Exception("BuildASCII for Bits field not supported."));
			}
			else
			{
				if (format == "LLVAR")
				{
					// remove length
					strMessage = md.ToString(2);
				}
				else if (format == "LLLVAR")
				{
					// remove length
					strMessage = md.ToString(3);
				}
				else if (format == "LLLLVAR")
				{
					// remove length
					strMessage = md.ToString(4);
				}
				else if (format == "LLLLLVAR")
				{
					// remove length
					strMessage = md.ToString(5);
				}
				else
				{
					strMessage = md.ToString();
				}
			}

			return strMessage;
		}

		/// <summary>
		/// Appends the ASCII form to message, prefix included. AlphaNumeric prefixes count bytes
		/// (data.Length), while Numeric prefixes count digits (BCDLength). So under LLVAR a 5-digit
		/// value held in 3 bytes is written as "05" followed by five digits.
		/// </summary>
		public void BuildASCII(MessageData message)
		{
			if (attribute == FieldAttributeType.AlphaNumeric)
			{
				if (format == "LLVAR")
				{
					message.Append(data.Length.ToString("00"));
					message.Append(data.ToString());
				}
				else if (format == "LLLVAR")
				{
					message.Append(data.Length.ToString("000"));
					message.Append(data.ToString());
				}
				else if (format == "LLLLVAR")
				{
					message.Append(data.Length.ToString("0000"));
					message.Append(data.ToString());
				}
				else if (format == "LLLLLVAR")
				{
					message.Append(data.Length.ToString("00000"));
					message.Append(data.ToString());
				}
				else
				{
					message.Append(data.ToString());
				}
			}
			else if (attribute == FieldAttributeType.Numeric)
			{
				if (format == "LLVAR")
				{
					message.Append(data.BCDLength.ToString("00"));
					message.Append(Utils.BcdToAsc(data));
				}
				else if (format == "LLLVAR")
				{
					message.Append(data.BCDLength.ToString("000"));
					message.Append(Utils.BcdToAsc(data));
				}
				else if (format == "LLLLVAR")
				{
					message.Append(data.BCDLength.ToString("0000"));
					message.Append(Utils.BcdToAsc(data));
				}
				else if (format == "LLLLLVAR")
				{
					message.Append(data.BCDLength.ToString("00000"));
					message.Append(Utils.BcdToAsc(data));
				}
				else
				{
					// A fixed-width field writes BCDLength digits with no prefix.
					message.Append(Conversions.BcdToAsc(data.RawData, 0, data.BCDLength));
				}
			}
			else if (attribute == FieldAttributeType.Bits)
			{
				message.Append(data);
			}
			else if (attribute == FieldAttributeType.TrackX)
			{
				// With IsBCD set, the hex string is cut to BCDLength digits, which drops the pad
				// nibble; the 'D' separator is written as '=', which ParseASCII reads back as D, and
				// the prefix counts the characters written.
				string track = data.ToHexEncodedString(false).Replace('D', '=');
				message.Append(track.Length.ToString("00"));
				message.Append(track);
			}
			else
			{
				throw (new Exception("Cannot build this field type."));
			}
		}

		/// <summary>
		/// Appends the packed wire form to message and mirrors Parse: digit counts of 2, 4 and 6
		/// give the 1, 2 and 3 byte prefixes that Parse reads. l is a 4-byte scratch buffer for the
		/// prefix; it is replaced by ASCII digit text when asciiLength is set.
		/// </summary>
		public void Build(MessageData message)
		{
			MessageData l = new MessageData(4);
			if (attribute == FieldAttributeType.AlphaNumeric)
			{
				if (format == "LLVAR")
				{
					if (asciiLength)
						l = new MessageData(data.Length.ToString("00"));
					else
						Utils.BinToBcd(data.Length, l, 0, 2);

					// build as binary coded
					message.Append(l);
					message.Append(data);
				}
				else if (format == "LLLVAR" ||
					format == "LLLLVAR")
				{
					// LLLVAR and LLLLVAR share the 4-digit packed prefix, but their ASCII prefixes
					// keep 3 and 4 digits.
					if (asciiLength)
						l = new MessageData(data.Length.ToString(format == "LLLVAR" ? "000" : "0000"));
					else
						Utils.BinToBcd(data.Length, l, 0, 4);

					// build as binary coded
					message.Append(l);
					message.Append(data);
				}
				else if (format == "LLLLLVAR")
				{
					if (asciiLength)
						l = new MessageData(data.Length.ToString("00000"));
					else
						Utils.BinToBcd(data.Length, l, 0, 6);

					// build as binary coded
					message.Append(l);
					message.Append(data);
				}
				else
				{
					message.Append(data);
				}
			}
			else if (attribute == FieldAttributeType.Numeric)
			{
				// Numeric prefixes carry the digit count BCDLength, not the byte length of data.
				if (format == "LLVAR")
				{
					// build as binary coded
					Utils.BinToBcd(data.BCDLength, l, 0, 2);
					message.Append(l);
					message.Append(data);
				}
				else if (format == "LLLVAR" ||
					format == "LLLLVAR")
				{
					// build as binary coded
					Utils.BinToBcd(data.BCDLength, l, 0, 4);
					message.Append(l);
					message.Append(data);
				}
				else if (format == "LLLLLVAR")
				{
					// build as binary coded
					Utils.BinToBcd(data.BCDLength, l, 0, 6);
					message.Append(l);
					message.Append(data);
				}
				else
				{
					message.Append(data);
				}
			}
			else if (attribute == FieldAttributeType.Bits)
			{
				message.Append(data);
			}
			else if (attribute == FieldAttributeType.TrackX)
			{
				// build as binary coded
				Utils.BinToBcd(data.BCDLength, l, 0, 2);
				message.Append(l);

				// pan holds maxWidth characters packed two per byte, so maxWidth 37 gives 18 + 1 =
				// 19 bytes. It is used only when data holds text rather than packed digits.
				MessageData pan = new MessageData(maxWidth/2+maxWidth%2);
				// this is in binary coded form
				if (data.IsBCD)
				{
					message.Append(data);
				}
				// convert (and pad if neccessary)
				else
				{
					Utils.AscToBcd(data.ToString(), pan);
					message.Append(pan);
				}
			}
			else
				throw (new Exception("Cannot build this field type."));
		}

		/// <summary>
		/// Throws unless length bytes from pos fit inside the filled part of message. Example: with
		/// Length 10, pos 7 and length 4 it throws, because only 3 bytes remain.
		/// </summary>
		private static void CheckLength(MessageData message, int pos, int length)
		{
			if (length < 0 || pos < 0 || length > message.Length - pos)
				throw (new Exception("Field length exceeds message data."));
		}

		public int Number
		{
			get { return fieldNumber; }
		}

		public bool IsNull
		{
			get
			{
				// field not set
				if (data == null)
					return true;

				return false;
			}
		}

		public bool IsASCIILength
		{
			get { return asciiLength; }
			set { asciiLength = value; }
		}

		/// <summary>
		/// Converts the value by its runtime type. null clears the field. int, long and decimal
		/// become maxWidth packed digits. DateTime is formatted with format and packed. MessageData
		/// is stored as given after a length check. string is padded or parsed, depending on the
		/// attribute. Any other type throws.
		/// </summary>
		public object Data
		{
			set
			{
				if (value == null)
				{
					// field explicitly set to not present
					data = null;
					return;
				}
				else if ((value is int) ||
						(value is long) ||
						(value is decimal))
				{
					if (attribute != FieldAttributeType.Numeric)
						throw (new Exception("Field must have attriubute of type Numeric."));

					// attribute must support this type
					if (maxWidth == 0)
						throw (new Exception("Field does not support this data type."));

					data = new MessageData((maxWidth/2)+(maxWidth%2));
					string strVal = "";
					if (value is decimal)
					{
						// F0 turns the decimal into whole-number text, rounding off any fraction,
						// so long.Parse accepts it.
						strVal = ((decimal)value).ToString("F0");
					}
					else
					{
						strVal = value.ToString();
					}
					Utils.BinToBcd(long.Parse(strVal), data, 0, maxWidth);
				}
				else if (value is DateTime)
				{
					if (attribute != FieldAttributeType.Numeric)
						throw (new Exception("Field must have attriubute of type Numeric."));

					// need formatting specified
					if (format.Length == 0)
						throw (new Exception("Cannot cast as DateTime. Format is not specified for this field."));

					// attribute must support this type
					if (maxWidth == 0)
						throw (new Exception("Field does not support this data type."));

					data = new MessageData((maxWidth/2)+(maxWidth%2));
					// Here format is the date pattern; "MMdd", for example, gives four digits for
					// a maxWidth of 4.
					Utils.AscToBcd(((DateTime)value).ToString(format), data);
				}
				else if (value is MessageData)
				{
					// determine if data is correct length
					if (attribute == FieldAttributeType.Numeric)
					{
						// len is the packed byte count, so maxWidth 12 gives 6 bytes, and a fixed
						// Numeric value must match it exactly.
						int len = (maxWidth/2)+(maxWidth%2);
						if (format == "")
						{
							if (((MessageData)value).Length != len)
								throw (new Exception("Field data must "+maxWidth.ToString()+" in length."));
							else
								data = (MessageData)value;
						}
						else if (format == "LLVAR" ||
							format == "LLLVAR")
						{
							// A len of 0 means no upper bound is checked.
							if (len > 0 && ((MessageData)value).Length > len)
								throw (new Exception("Field data is too long."));
							else
								data = (MessageData)value;
						}
					}
					else if (attribute == FieldAttributeType.AlphaNumeric || attribute == FieldAttributeType.TrackX)
					{
						if (format == "")
						{
							if (((MessageData)value).Length != maxWidth)
								throw (new Exception("Field data must "+maxWidth.ToString()+" in length."));
							else
								data = (MessageData)value;
						}
						else if (format == "LLVAR" ||
							format == "LLLVAR" ||
							format == "LLLLVAR" ||
							format == "LLLLLVAR")
						{
							if (maxWidth > 0 && ((MessageData)value).Length > maxWidth)
								throw (new Exception("Field data is too long."));
							else
								data = (MessageData)value;
						}
					}
					else
						throw (new Exception("Field must have attriubute of type AlphaNumeric, Numeric or TrackX."));
				}
				else if (value is string)
				{
					// Non-AlphaNumeric fields are packed by ParseASCII; the format branches below
					// are for AlphaNumeric text.
					if (attribute != FieldAttributeType.AlphaNumeric)
					{
						// parse and re-assign
						ParseASCII((string)value);
					}
					else if (format == "")
					{
						// pad out and chop off if neccessary
						data = new MessageData(((string)value).PadRight(maxWidth, ' ').Substring(0, maxWidth));
					}
					else if (format == "LLVAR" ||
						format == "LLLVAR" ||
						format == "LLLLVAR" ||
						format == "LLLLLVAR")
					{
						// Prefixed text is stored as given, one byte per char. Fixed text has
						// already been padded with spaces or cut to maxWidth above, so "AB" in a
						// 5-wide field becomes "AB" plus three spaces.
						if (maxWidth > 0 && ((string)value).Length > maxWidth)
							throw (new Exception("Field data is too long."));
						else
							data = new MessageData((string)value);
					}
				}
				else
				{
					throw (new Exception("Field data is of invalid class type."));
				}
			}
		}

		/// <summary>
		/// The Numeric casts unpack from the start of the body, reading (maxWidth/2)+(maxWidth%2)
		/// bytes; maxWidth 12 reads 6.
		/// </summary>
		public static explicit operator decimal? (AS2805Field field)
		{
			if (field.attribute != FieldAttributeType.Numeric)
				throw (new Exception("Cannot cast as decimal. Must have attriubute of type Numeric."));

			if (field.maxWidth == 0)
				throw (new Exception("Cannot cast as decimal. Field is empty."));

			return Conversions.BcdToBin(field.data.RawData, 0, field.maxWidth/2+field.maxWidth%2);
		}

		public static explicit operator int? (AS2805Field field)
		{
			if (field.attribute != FieldAttributeType.Numeric)
				throw (new Exception("Cannot cast as int. Must have attriubute of type Numeric."));

			if (field.maxWidth == 0)
				throw (new Exception("Cannot cast as int. Field is empty."));

			return (int)Conversions.BcdToBin(field.data.RawData, 0, field.maxWidth/2+field.maxWidth%2);
		}

		public static explicit operator long? (AS2805Field field)
		{
			if (field.attribute != FieldAttributeType.Numeric)
				throw (new Exception("Cannot cast as long. Must have attriubute of type Numeric."));

			if (field.maxWidth == 0)
				throw (new Exception("Cannot cast as long. Field is empty."));

			return Conversions.BcdToBin(field.data.RawData, 0, field.maxWidth/2+field.maxWidth%2);
		}

		public static explicit operator string (AS2805Field field)
		{
			if (field.attribute != FieldAttributeType.AlphaNumeric)
				throw (new Exception("Cannot cast as string. Must have attriubute of type AlphaNumeric."));

			return field.data.ToEncodedString();
		}

		public static explicit operator DateTime? (AS2805Field field)
		{
			// need formatting specified
			if (field.format.Length == 0)
				throw (new Exception("Cannot cast as DateTime. Format is not specified for this field."));

			// attribute must support this type
			if (field.maxWidth == 0)
				throw (new Exception("Cannot cast as DateTime. Field is empty."));

			// AlphaNumeric dates take the first maxWidth characters, and Numeric dates unpack
			// maxWidth digits. Both are parsed with format as the exact pattern.
			if (field.attribute == FieldAttributeType.AlphaNumeric)
				return DateTime.ParseExact(field.data.ToString().Substring(0, field.maxWidth), field.format, null);
			if (field.attribute == FieldAttributeType.Numeric)
				return DateTime.ParseExact(Conversions.BcdToAsc(field.data.RawData, 0, field.maxWidth), field.format, null);

			throw (new Exception("Cannot cast as DateTime. Must have attriubute of type AlphaNumeric or Numeric."));
		}

		public static explicit operator MessageData (AS2805Field field)
		{
			// Returns the stored buffer itself, or null when the field is absent.
			return field.data;
		}
	}
}
