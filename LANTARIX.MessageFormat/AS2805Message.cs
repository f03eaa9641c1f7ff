using System;
using LANTARIX.Util;

namespace LANTARIX.MessageFormat
{
	/// <summary>
	/// Message based on standard AS2805 message format.
	/// Messages are both transmitted and received, can be parsed and built.
	/// Used for parsing, building, sending/receiving AS2805 messages.
	/// </summary>
	public class AS2805Message
	{
		/// <summary>Fields array.</summary>
		private AS2805Field[] fields = new AS2805Field[129];
		/// <summary>Flags is a primary bitmap extended</summary>
		private bool extendedBitmap;
		/// <summary>Length of whole message</summary>
		private int msgLength;
		/// <summary>Message type</summary>
		private int msgType;
		/// <summary>Bitmap</summary>
		private byte[] bitmap;
		/// <summary>MAC data</summary>
		private MessageData mac;
		/// <summary>Raw message data</summary>
		private MessageData rawData;
		/// <summary>
		/// Flag to determine if the message must be sent/received in ascii or binary.
		/// </summary>
		private bool asciiOnly;
        /// <summary>
        /// Source Host ID
        /// </summary>
        private string _HostID;
        /// <summary>
        /// Source Stream ID
        /// </summary>
        private string _StreamID;
        /// <summary>
        ///  Licence for messaging
        /// </summary>
        private string _LicenseKey;
        /// <summary>
        /// Flag to determine if the alpha, numeric, alphanumeric and special
        /// fields have a length indicator that varies.
        /// </summary>
        private bool _ASCIIVariableLengthForAlphaNum;
        /// <summary>
        /// Date the message was cerated
        /// </summary>
        private DateTime? _WhenCreated;

        /// <summary>
		/// Constructor. Initialise the message type and fields.
		/// </summary>
		public AS2805Message()
		{
			// Message bitmap.
			this.bitmap			= new byte[16];
			this.extendedBitmap	= false;
			this.mac			= null;
			this.asciiOnly 		= false;

			// Initialize the fields.
			this.Init();
		}

		/// <summary>
		/// Initialize the message fields
		/// </summary>
		protected void AddField(AS2805Field theField)
		{
			fields[theField.Number] = theField;
		}

		/// <summary>
		/// Initialize the message fields. 
		/// This is based on the ISO 8583 binary format.
		/// </summary>
		/// <returns></returns>
		private void Init()
		{
			AddField(new AS2805Field(2,		"LLVAR"		, AS2805Field.FieldAttributeType.Numeric		,	20));
			AddField(new AS2805Field(3,		""			, AS2805Field.FieldAttributeType.Numeric		,	6));
			AddField(new AS2805Field(4,		""			, AS2805Field.FieldAttributeType.Numeric		,	12));
			AddField(new AS2805Field(5,		""			, AS2805Field.FieldAttributeType.Numeric		,	12));
			AddField(new AS2805Field(6,		""			, AS2805Field.FieldAttributeType.Numeric		,	12));
			AddField(new AS2805Field(7,		"MMddHHmmss", AS2805Field.FieldAttributeType.Numeric		,	10));
			AddField(new AS2805Field(8,		""			, AS2805Field.FieldAttributeType.Numeric		,	8));
			AddField(new AS2805Field(9,		""			, AS2805Field.FieldAttributeType.Numeric		,	8));
			AddField(new AS2805Field(10,	""			, AS2805Field.FieldAttributeType.Numeric		,	6));
			AddField(new AS2805Field(11,	""			, AS2805Field.FieldAttributeType.Numeric		,	6));
			AddField(new AS2805Field(12,	"HHmmss"	, AS2805Field.FieldAttributeType.Numeric		,	6));
			AddField(new AS2805Field(13,	"MMdd"		, AS2805Field.FieldAttributeType.Numeric		,	4));
			AddField(new AS2805Field(14,	"yyMM"		, AS2805Field.FieldAttributeType.Numeric		,	4));
			AddField(new AS2805Field(15,	"MMdd"		, AS2805Field.FieldAttributeType.Numeric		,	4));
			AddField(new AS2805Field(16,	"MMdd"		, AS2805Field.FieldAttributeType.Numeric		,	4));
			AddField(new AS2805Field(17,	"MMdd"		, AS2805Field.FieldAttributeType.Numeric		,	4));
			AddField(new AS2805Field(18,	""			, AS2805Field.FieldAttributeType.Numeric		,	4));
			AddField(new AS2805Field(19,	""			, AS2805Field.FieldAttributeType.Numeric		,	3));
			AddField(new AS2805Field(20,	""			, AS2805Field.FieldAttributeType.Numeric		,	3));
			AddField(new AS2805Field(21,	""			, AS2805Field.FieldAttributeType.Numeric		,	3));
			AddField(new AS2805Field(22,	""			, AS2805Field.FieldAttributeType.Numeric		,	3));
			AddField(new AS2805Field(23,	""			, AS2805Field.FieldAttributeType.Numeric		,	3));
			AddField(new AS2805Field(24,	""			, AS2805Field.FieldAttributeType.Numeric		,	3));
			AddField(new AS2805Field(25,	""			, AS2805Field.FieldAttributeType.Numeric		,	2));
			AddField(new AS2805Field(26,	""			, AS2805Field.FieldAttributeType.Numeric		,	2));
			AddField(new AS2805Field(27,	""			, AS2805Field.FieldAttributeType.Numeric		,	1));
			AddField(new AS2805Field(28,	""			, AS2805Field.FieldAttributeType.Numeric		,	8));
			AddField(new AS2805Field(29,	""			, AS2805Field.FieldAttributeType.Numeric		,	8));
			AddField(new AS2805Field(30,	""			, AS2805Field.FieldAttributeType.Numeric		,	8));
			AddField(new AS2805Field(31,	""			, AS2805Field.FieldAttributeType.Numeric		,	8));
			AddField(new AS2805Field(32,	"LLVAR"	    , AS2805Field.FieldAttributeType.Numeric		,	11));
			AddField(new AS2805Field(33,	"LLVAR"		, AS2805Field.FieldAttributeType.Numeric		,	11));
			AddField(new AS2805Field(34,	"LLVAR"		, AS2805Field.FieldAttributeType.Numeric		,	28));
			AddField(new AS2805Field(35,	"LLVAR"		, AS2805Field.FieldAttributeType.TrackX			,	37));
			AddField(new AS2805Field(36,	"LLLVAR"	, AS2805Field.FieldAttributeType.TrackX			,	104));
			AddField(new AS2805Field(37,	""			, AS2805Field.FieldAttributeType.AlphaNumeric	,	12));
			AddField(new AS2805Field(38,	""			, AS2805Field.FieldAttributeType.AlphaNumeric	,	6));
			AddField(new AS2805Field(39,	""			, AS2805Field.FieldAttributeType.AlphaNumeric	,	2));
			AddField(new AS2805Field(40,	""			, AS2805Field.FieldAttributeType.AlphaNumeric	,	3));
			AddField(new AS2805Field(41,	""			, AS2805Field.FieldAttributeType.AlphaNumeric	,	8));
			AddField(new AS2805Field(42,	""			, AS2805Field.FieldAttributeType.AlphaNumeric	,	15));
			AddField(new AS2805Field(43,	""			, AS2805Field.FieldAttributeType.AlphaNumeric	,	40));
			AddField(new AS2805Field(44,	"LLVAR"		, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));
			AddField(new AS2805Field(45,	"LLVAR"	    , AS2805Field.FieldAttributeType.AlphaNumeric	,	0));
			AddField(new AS2805Field(46,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));
			AddField(new AS2805Field(47,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));
			AddField(new AS2805Field(48,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));
			AddField(new AS2805Field(49,	""			, AS2805Field.FieldAttributeType.AlphaNumeric	,	3));
			AddField(new AS2805Field(50,	""			, AS2805Field.FieldAttributeType.AlphaNumeric	,	3));
      AddField(new AS2805Field(51,	"LLLLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0, true));
			AddField(new AS2805Field(52,	""			, AS2805Field.FieldAttributeType.Bits			,	64));
			AddField(new AS2805Field(53,	""			, AS2805Field.FieldAttributeType.Numeric		,	16));
			AddField(new AS2805Field(54,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));
			AddField(new AS2805Field(55,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));
			AddField(new AS2805Field(56,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));
			AddField(new AS2805Field(57,	""			, AS2805Field.FieldAttributeType.Numeric		,	12));
			AddField(new AS2805Field(58,	""			, AS2805Field.FieldAttributeType.Numeric		,	12));
			AddField(new AS2805Field(59,	""			, AS2805Field.FieldAttributeType.Numeric		,	12));
			AddField(new AS2805Field(60,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));
			AddField(new AS2805Field(61,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));
			AddField(new AS2805Field(62,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));
			AddField(new AS2805Field(63,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));		
			AddField(new AS2805Field(64,	""			, AS2805Field.FieldAttributeType.Bits			,	64));		
			AddField(new AS2805Field(65,	""			, AS2805Field.FieldAttributeType.Bits			,	64));		
			AddField(new AS2805Field(66,	""			, AS2805Field.FieldAttributeType.Numeric		,	2));		
			AddField(new AS2805Field(67,	""			, AS2805Field.FieldAttributeType.Numeric		,	2));		
			AddField(new AS2805Field(68,	""			, AS2805Field.FieldAttributeType.Numeric		,	3));		
			AddField(new AS2805Field(69,	""			, AS2805Field.FieldAttributeType.Numeric		,	3));		
			AddField(new AS2805Field(70,	""			, AS2805Field.FieldAttributeType.Numeric		,	3));		
			AddField(new AS2805Field(71,	""			, AS2805Field.FieldAttributeType.Numeric		,	4));		
			AddField(new AS2805Field(72,	""			, AS2805Field.FieldAttributeType.Numeric		,	4));		
			AddField(new AS2805Field(73,	"yyMMdd"		, AS2805Field.FieldAttributeType.Numeric		,	6));		
			AddField(new AS2805Field(74,	""			, AS2805Field.FieldAttributeType.Numeric		,	10));		
			AddField(new AS2805Field(75,	""			, AS2805Field.FieldAttributeType.Numeric		,	10));		
			AddField(new AS2805Field(76,	""			, AS2805Field.FieldAttributeType.Numeric		,	10));		
			AddField(new AS2805Field(77,	""			, AS2805Field.FieldAttributeType.Numeric		,	10));		
			AddField(new AS2805Field(78,	""			, AS2805Field.FieldAttributeType.Numeric		,	10));		
			AddField(new AS2805Field(79,	""			, AS2805Field.FieldAttributeType.Numeric		,	10));		
			AddField(new AS2805Field(80,	""			, AS2805Field.FieldAttributeType.Numeric		,	10));		
			AddField(new AS2805Field(81,	""			, AS2805Field.FieldAttributeType.Numeric		,	10));		
			AddField(new AS2805Field(82,	""			, AS2805Field.FieldAttributeType.Numeric		,	12));		
			AddField(new AS2805Field(83,	""			, AS2805Field.FieldAttributeType.Numeric		,	12));		
			AddField(new AS2805Field(84,	""			, AS2805Field.FieldAttributeType.Numeric		,	12));		
			AddField(new AS2805Field(85,	""			, AS2805Field.FieldAttributeType.Numeric		,	12));		
			AddField(new AS2805Field(86,	""			, AS2805Field.FieldAttributeType.Numeric		,	16));		
			AddField(new AS2805Field(87,	""			, AS2805Field.FieldAttributeType.Numeric		,	16));		
			AddField(new AS2805Field(88,	""			, AS2805Field.FieldAttributeType.Numeric		,	16));		
			AddField(new AS2805Field(89,	""			, AS2805Field.FieldAttributeType.Numeric		,	16));		
			AddField(new AS2805Field(90,	""			, AS2805Field.FieldAttributeType.Numeric		,	42));		
			AddField(new AS2805Field(91,	""			, AS2805Field.FieldAttributeType.AlphaNumeric	,	1));		
			AddField(new AS2805Field(92,	""			, AS2805Field.FieldAttributeType.AlphaNumeric	,	2));		
			AddField(new AS2805Field(93,	""			, AS2805Field.FieldAttributeType.AlphaNumeric	,	5));		
			AddField(new AS2805Field(94,	""			, AS2805Field.FieldAttributeType.AlphaNumeric	,	7));		
			AddField(new AS2805Field(95,	""			, AS2805Field.FieldAttributeType.AlphaNumeric	,	42));		
			AddField(new AS2805Field(96,	""			, AS2805Field.FieldAttributeType.Bits			,	64));		
			AddField(new AS2805Field(97,	""			, AS2805Field.FieldAttributeType.Numeric		,	18));		
			AddField(new AS2805Field(98,	"LLVAR"		, AS2805Field.FieldAttributeType.AlphaNumeric	,	25));	
			AddField(new AS2805Field(99,	"LLVAR"		, AS2805Field.FieldAttributeType.Numeric		,	11));	
			AddField(new AS2805Field(100,	"LLVAR"    	, AS2805Field.FieldAttributeType.Numeric		,	11));	
			AddField(new AS2805Field(101,	"LLVAR"		, AS2805Field.FieldAttributeType.AlphaNumeric	,	17));	
			AddField(new AS2805Field(102,	"LLVAR"		, AS2805Field.FieldAttributeType.AlphaNumeric	,	28));	
			AddField(new AS2805Field(103,	"LLVAR"		, AS2805Field.FieldAttributeType.AlphaNumeric	,	28));	
			AddField(new AS2805Field(104,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));	
			AddField(new AS2805Field(105,	"LLLVAR"   	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));	
			AddField(new AS2805Field(106,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));	
			AddField(new AS2805Field(107,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));	
			AddField(new AS2805Field(108,	"LLLVAR"   	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));	
			AddField(new AS2805Field(109,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));	
			AddField(new AS2805Field(110,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));	
			AddField(new AS2805Field(111,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));	
			AddField(new AS2805Field(112,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));	
			AddField(new AS2805Field(113,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));	
			AddField(new AS2805Field(114,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));	
			AddField(new AS2805Field(115,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));	
			AddField(new AS2805Field(116,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));	
			AddField(new AS2805Field(117,	""			, AS2805Field.FieldAttributeType.AlphaNumeric	,	2));	
			AddField(new AS2805Field(118,	""			, AS2805Field.FieldAttributeType.Numeric		,	10));	
			AddField(new AS2805Field(119,	""			, AS2805Field.FieldAttributeType.Numeric		,	16));	
			AddField(new AS2805Field(120,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));	
			AddField(new AS2805Field(121,	"LLLVAR"    , AS2805Field.FieldAttributeType.AlphaNumeric	,	0));	
			AddField(new AS2805Field(122,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));	
			AddField(new AS2805Field(123,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));	
			AddField(new AS2805Field(124,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));	
			AddField(new AS2805Field(125,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));	
			AddField(new AS2805Field(126,	"LLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));	
			AddField(new AS2805Field(127,	"LLLLVAR"	, AS2805Field.FieldAttributeType.AlphaNumeric	,	0));	
			AddField(new AS2805Field(128,	""			, AS2805Field.FieldAttributeType.Bits			,	64));		
		}

		/// <summary>
		/// Parses the raw message data into the message object/fields
		/// </summary>
		/// <param name="message">Raw Message Data</param>
		/// <returns>True if Parsed OK</returns>
		public bool Parse(MessageData message)
		{
			int pos = 0;
			bool hadData = true;

			// Store the raw data
			rawData = message;
			
			// Check message length
			msgLength = message.Length;	
			if (msgLength == 0)
				return false;	

			// Parse the message type
			ParseMessageType(message, ref pos);
			if (pos >= msgLength)
				return false;	

			// Check to make sure we have all the bitmap data
			if (pos + (asciiOnly ? 16 : 8) >= msgLength)
				return false;

			// Parse the message bitmap
			ParseMessageBitmap(message, ref pos);
			extendedBitmap = BitTest(1);
			if (BitTest(1)) 
			{
				// Has extended bitmap, check and parse it
				if (pos + (asciiOnly ? 16 : 8) >= msgLength) 
					return false;

				// Parse the extended bitmap
				ParseMessageExtendedBitmap(message, ref pos);
			}

			// Check if parsing fields in ascii
			if (asciiOnly) 
			{
				// Parse the fields according to the bitmap
				foreach (AS2805Field field in fields)
				{
					if (field != null && BitTest(field.Number)) 
					{
						field.ParseASCII(message, ref pos);					
					}
				}
			}
			else
			{
				// Parse the fields according to the bitmap
				foreach (AS2805Field field in fields)
				{
					if (field != null && BitTest(field.Number)) 
					{
						ApplyASCIIVariableLength(field);
						field.Parse(message, ref pos);
					}
				}
			}

            // Set the created on date (the actual date the message was parsed)
            _WhenCreated = DateTime.Now;

            return hadData;
		}

		/// <summary>
		/// With the exception of DE-051, the length indicator of each field follows the configured
		/// ascii variable length setting, when parsing and when building.
		/// </summary>
		private void ApplyASCIIVariableLength(AS2805Field field)
		{
			if (field.Number != 51)
				field.IsASCIILength = _ASCIIVariableLengthForAlphaNum;
		}

		/// <summary>
		/// Parse the message type
		/// </summary>
		/// <param name="message">Message Data</param>
		/// <param name="pos">Message position</param>
		private void ParseMessageType(MessageData message, ref int pos) 
		{
			// Check if parsing fields in ascii
			if (asciiOnly) 
			{
				msgType = int.Parse(message.ToString(pos, 4));
				pos += 4;
			}
			else
			{
				// The message type is always two bytes in binary
				msgType = (int)Conversions.BcdToBin(message.RawData, pos, 2);
				pos += 2;
			}
		}

		/// <summary>
		/// Parse the message bitmap
		/// </summary>
		/// <param name="message">Message Data</param>
		/// <param name="pos">Message position</param>
		private void ParseMessageBitmap(MessageData message, ref int pos) 
		{
			// Check if parsing fields in ascii
			if (asciiOnly) 
			{
				// Parse the first 8 bytes of the bitmap, if there is an extended bitmap
				// then the first bit (the extended bit) will be '1'
				bitmap[0] = byte.Parse(message.ToString(pos, 2), System.Globalization.NumberStyles.HexNumber);
				pos		 += 2;
				bitmap[1] = byte.Parse(message.ToString(pos, 2), System.Globalization.NumberStyles.HexNumber);
				pos		 += 2;
				bitmap[2] = byte.Parse(message.ToString(pos, 2), System.Globalization.NumberStyles.HexNumber);
				pos		 += 2;
				bitmap[3] = byte.Parse(message.ToString(pos, 2), System.Globalization.NumberStyles.HexNumber);
				pos		 += 2;
				bitmap[4] = byte.Parse(message.ToString(pos, 2), System.Globalization.NumberStyles.HexNumber);
				pos		 += 2;
				bitmap[5] = byte.Parse(message.ToString(pos, 2), System.Globalization.NumberStyles.HexNumber);
				pos		 += 2;
				bitmap[6] = byte.Parse(message.ToString(pos, 2), System.Globalization.NumberStyles.HexNumber);
				pos		 += 2;
				bitmap[7] = byte.Parse(message.ToString(pos, 2), System.Globalization.NumberStyles.HexNumber);
				pos		 += 2;
			}
			else
			{
				// Parse the first 8 bytes of the bitmap, if there is an extended bitmap
				// then the first bit (the extended bit) will be '1'
				bitmap[0] = message.RawData[pos++];
				bitmap[1] = message.RawData[pos++];
				bitmap[2] = message.RawData[pos++];
				bitmap[3] = message.RawData[pos++];
				bitmap[4] = message.RawData[pos++];
				bitmap[5] = message.RawData[pos++];
				bitmap[6] = message.RawData[pos++];
				bitmap[7] = message.RawData[pos++];
			}

			// Clear the rest of the bitmap bytes
			bitmap[8]  = 0;
			bitmap[9]  = 0;
			bitmap[10] = 0;
			bitmap[11] = 0;
			bitmap[12] = 0;
			bitmap[13] = 0;
			bitmap[14] = 0;
			bitmap[15] = 0;
		}

		/// <summary>
		/// Parse the extended message bitmap
		/// </summary>
		/// <param name="message">Message data</param>
		/// <param name="pos">Message position</param>
		private void ParseMessageExtendedBitmap(MessageData message, ref int pos) 
		{
			// Check if parsing fields in ascii
			if (asciiOnly) 
			{
				// Parse the 2nd 8 Bytes of the extended bitmap
				bitmap[8]  = byte.Parse(message.ToString(pos, 2), System.Globalization.NumberStyles.HexNumber);
				pos		  += 2;
				bitmap[9]  = byte.Parse(message.ToString(pos, 2), System.Globalization.NumberStyles.HexNumber);
				pos		  += 2;
				bitmap[10] = byte.Parse(message.ToString(pos, 2), System.Globalization.NumberStyles.HexNumber);
				pos		  += 2;
				bitmap[11] = byte.Parse(message.ToString(pos, 2), System.Globalization.NumberStyles.HexNumber);
				pos		  += 2;
				bitmap[12] = byte.Parse(message.ToString(pos, 2), System.Globalization.NumberStyles.HexNumber);
				pos		  += 2;
				bitmap[13] = byte.Parse(message.ToString(pos, 2), System.Globalization.NumberStyles.HexNumber);
				pos		  += 2;
				bitmap[14] = byte.Parse(message.ToString(pos, 2), System.Globalization.NumberStyles.HexNumber);
				pos		  += 2;
				bitmap[15] = byte.Parse(message.ToString(pos, 2), System.Globalization.NumberStyles.HexNumber);
				pos		  += 2;
			}
			else
			{
				// Parse the 2nd 8 Bytes of the extended bitmap
				bitmap[8]  = message.RawData[pos++];
				bitmap[9]  = message.RawData[pos++];
				bitmap[10] = message.RawData[pos++];
				bitmap[11] = message.RawData[pos++];
				bitmap[12] = message.RawData[pos++];
				bitmap[13] = message.RawData[pos++];
				bitmap[14] = message.RawData[pos++];
				bitmap[15] = message.RawData[pos++];
			}
		}

		/// <summary>
		/// Build the raw data message
		/// </summary>
		/// <returns>Message Data</returns>
		public MessageData Build()
		{
			int bitmapOffset;

			// Create the raw message data
			MessageData message = new MessageData(12000);

			// The bitmap is made again from the fields present now
			ClearBitMap();

			// Build the message type
			BuildMessageType(message);

			// Save the offset to the bitmap
			bitmapOffset = message.Length;

			// Make space for the bitmap
			if (asciiOnly) 
			{
				message.Append(0, 16);
			}
			else
			{
				message.Append(0, 8);
			}

			// Check if extended bitmap
			if (extendedBitmap) 
			{				
				// Set the extended bitmap bit and make space
				BitSet(1);
				if (asciiOnly) 
				{
					message.Append(0, 16);
				}
				else
				{
					message.Append(0, 8);
				}
			}

			// Build all the fields depending upon the bitmap and fields; the mac goes last, below
			int macField = extendedBitmap ? 128 : 64;
			foreach (AS2805Field field in fields)
			{
				if (field != null && !field.IsNull && field.Number != macField) 
				{
					BitSet(field.Number);
					if (asciiOnly) 
					{
						field.BuildASCII(message);
					}
					else
					{
						ApplyASCIIVariableLength(field);
						field.Build(message);
					}
				}
			}

			// Check if MAC Data
			if (extendedBitmap)
			{
				if (mac != null || !fields[128].IsNull)
				{
					// Set the mac flag in the bitmap
					BitSet(128);

					// Make space for the mac
					message.Append(0, 8);
				}
			} 
			else 
			{
				if (mac != null || !fields[64].IsNull) 
				{
					// Set the mac flag in the bitmap
					BitSet(64);

					// Make space for the mac
					message.Append(0, 8);
				}
			}

			// Build the message bitmap
			BuildMessageBitmap(message, bitmapOffset);

			// Check if a mac is required and build it
			if ((!extendedBitmap && (mac != null || !fields[64].IsNull)) ||
				(extendedBitmap && (mac != null || !fields[128].IsNull))) 
			{			
				// Offset of the mac, which follows the rest of the message data.
				int dataLength = message.Length - /* mac length */ 8;

				// The mac set through MAC, else the mac field's own, else zero bytes.
				MessageData macData = mac ?? (MessageData)fields[macField];
				byte[] macValue = macData != null ? macData.ToByteArray(0, 8) : new byte[8];

				// Overwrite the previously created mac.
				message.Set(macValue, 0, 8, dataLength);
			}			

			rawData = message;
            // Set the created on date (the actual date the message was built)
            _WhenCreated = DateTime.Now;

            return message;
		}

		/// <summary>
		/// Build the message type
		/// </summary>
		/// <param name="message">Message data so far</param>
		/// <returns></returns>
		private void BuildMessageType(MessageData message) 
		{
			// Check if building message in ascii
			if (asciiOnly) 
			{
				message.Append(msgType.ToString("0000"));
			}
			else
			{
				// The message type is always two bytes in binary
				byte[] data = new byte[3];
				Conversions.BinToBcd(msgType, data, 0, 4);
				message.Append(data, 0, 2);
			}
		}

		/// <summary>
		/// Build the message bitmap
		/// </summary>
		/// <param name="message">Message data</param>
		/// <param name="offset">Offset of bitmap already in the message data</param>
		private void BuildMessageBitmap(MessageData message, int offset) 
		{
			// Check if building message in ascii
			if (asciiOnly) 
			{
				if (extendedBitmap) 
				{
					MessageData bitmapData = new MessageData(32);
					bitmapData.Append(Utils.HexEncode(bitmap, 16, false));

					// Set the bitmap
					message.Set(bitmapData.RawData, 0, 32, offset);
				} 
				else 
				{
					MessageData bitmapData = new MessageData(16);
					bitmapData.Append(Utils.HexEncode(bitmap, 8, false));

					// Set the bitmap
					message.Set(bitmapData.RawData, 0, 16, offset);
				}
			}
			else
			{
				// Set the bitmap
				message.Set(bitmap, 0, 8, offset);

				if (extendedBitmap) 
				{
					// Set the bitmap
					message.Set(bitmap, 8, 8, offset + 8);
				}
			}			
		}

		/// <summary>
		/// Determine whether a bit is 1
		/// </summary>
		/// <param name="bitNumber">Bit number to test</param>
		/// <returns>True if bit is 1</returns>
		public bool BitTest(int bitNumber) 
		{
			byte theByte;
			int  bitPos;

			// Bit numbers start at 1, which is the left most bit of the first byte.

			// Find the byte where the bit is stored
			theByte = bitmap[(bitNumber - 1) / 8];

			// Find the correct bit position
			bitPos = 7 - ((bitNumber - 1) % 8);

			// Check the bit
			if (((theByte >> bitPos) & 1) != 1)
				return false;

			// Had a 1 at that position - return true
			return true;
		}

		/// <summary>
		/// Set the bit in the bitmap at the specified position
		/// </summary>
		/// <param name="bitNumber">Bit number to set</param>
		public void BitSet(int bitNumber) 
		{
			// Set the bit in the bitmap
			bitmap[(bitNumber - 1) / 8] |= (byte)(1 << (7 - ((bitNumber - 1) % 8)));
		}

		/// <summary>
		/// Clear all the bits in the bitmap
		/// </summary>
		public void ClearBitMap() 
		{
			// Initialise the bitmap
			bitmap[0]	= 0x00;
			bitmap[1]	= 0x00;
			bitmap[2]	= 0x00;
			bitmap[3]	= 0x00; 
			bitmap[4]	= 0x00;
			bitmap[5]	= 0x00;
			bitmap[6]	= 0x00;
			bitmap[7]	= 0x00;
			bitmap[8]	= 0x00;
			bitmap[9]	= 0x00;
			bitmap[10]	= 0x00;
			bitmap[11]	= 0x00;
			bitmap[12]	= 0x00;
			bitmap[13]	= 0x00;
			bitmap[14]	= 0x00;
			bitmap[15]	= 0x00;
		}

		/// <summary>
		/// Fields
		/// </summary>
		public AS2805Field[] Fields 
		{
			get { return fields; }
		}


		/// <summary>
		/// Returns or specifies the message type
		/// </summary>
		public int Type 
		{
			get { return msgType; }
			set { msgType = value; }
		}

		/// <summary>
		/// Returns or specifies the message type as a string
		/// </summary>
		public string TypeString 
		{
			get { return msgType.ToString("0000"); }
			set { msgType = int.Parse(value); }
		}

		/// <summary>
		/// Returns or specifies wether the primary bitmap is extended
		/// </summary>
		public bool ExtendedBitmap 
		{
			get { return extendedBitmap; }
			set { extendedBitmap = value; }
		}

        /// <summary>
        /// Gets the date that the message was created
        /// </summary>
        public DateTime? WhenCreated
        {
            get { return _WhenCreated; }
        }

		// Setters and Getters for the Fields

		/// <summary>
		/// Setter and Getter for Field Number 2 (Primary Account Number)
		/// </summary>
		public MessageData PAN	
		{
			get { return fields[2].IsNull ? null : (MessageData)fields[2];}
			set { fields[2].Data = value;}
		}

		/// <summary>
		/// Setter and Getter for Field Number 2 (Primary Account Number String)
		/// </summary>
		public string PANString	
		{
			get { return fields[2].IsNull ? null :fields[2].BuildASCII(); }
			set { fields[2].ParseASCII(value);}
		}

		/// <summary>
		/// Setter and Getter for Field Number 3 (Processing Code)
		/// </summary>
		public int? ProcessingCode		
		{
			get { return fields[3].IsNull ? null : (int?)fields[3]; }
			set { fields[3].Data = value;}
		}

		/// <summary>
		/// Setter and Getter for Field Number 3 (Processing Code String)
		/// </summary>
		public string ProcessingCodeString		
		{
			get { return fields[3].IsNull ? null : fields[3].BuildASCII(); }
			set {fields[3].ParseASCII(value);}
		}

		/// <summary>
		/// Setter and Getter for Field Number 4 (Transaction Amount)
		/// </summary>
		public decimal? TransactionAmount
		{
			get { return fields[4].IsNull ? null : (decimal?)fields[4];}
			set { fields[4].Data = value;}
		}

		/// <summary>
		/// Setter and Getter for Field Number 4 (Transaction Amount String)
		/// </summary>
		public string TransactionAmountString
		{
			get { return fields[4].IsNull ? null :fields[4].BuildASCII(); }
			set { fields[4].ParseASCII(value); }
		}

		/// <summary>
		/// Setter and Getter for Field Number 5 (Settlement Amount)
		/// </summary>
		public decimal? SettlementAmount
		{
			get { return fields[5].IsNull ? null :(decimal?)fields[5];}
			set { fields[5].Data = value;}
		}

		/// <summary>
		/// Setter and Getter for Field Number 5 (Settlement Amount String)
		/// </summary>
		public string SettlementAmountString
		{
            get { return fields[5].IsNull ? null : fields[5].BuildASCII(); }
			set { fields[5].ParseASCII(value);}
		}

		/// <summary>
		/// Setter and Getter for Field Number 7 (Transmission DateTime)
		/// In the format MMDDhhmmss
		/// </summary>
		public DateTime? TransmissionDateTime
		{
			get { return fields[7].IsNull ? null : (DateTime?)fields[7]; }
			set { fields[7].Data = value;}
		}

		/// <summary>
		/// Setter and Getter for Field Number 7 (Transmission Date)
		/// </summary>
		public string TransmissionDateTimeString
		{
			get { return fields[7].IsNull ? null : fields[7].BuildASCII(); }
			set { fields[7].ParseASCII(value); }
		}

		/// <summary>
		/// Setter and Getter for Field Number 11 (System Trace Audit Number)
		/// </summary>
		public int? STAN
		{
			get { return fields[11].IsNull ? null : (int?)fields[11]; }
			set { fields[11].Data = value; }
		}

		/// <summary>
		/// Setter and Getter for Field Number 11 (System Trace Audit Number)
		/// </summary>
		public string STANString
		{
			get { return fields[11].IsNull ? null : fields[11].BuildASCII(); }
			set { fields[11].ParseASCII(value); }
		}

		/// <summary>
		/// Setter and Getter for Field Number 12 (Local Transaction Time)
		/// </summary>
		public DateTime? LocalTransactionTime
		{
			get { return fields[12].IsNull ? null : (DateTime?)fields[12]; }
			set { fields[12].Data = value;}
		}

		/// <summary>
		/// Setter and Getter for Field Number 12 (Local Transaction Time)
		/// </summary>
		public string LocalTransactionTimeString
		{
			get { return fields[12].IsNull ? null : fields[12].BuildASCII(); }
			set { fields[12].ParseASCII(value);}
		}

		/// <summary>
		/// Setter and Getter for Field Number 13 (Local Transaction Date)
		/// </summary>
		public DateTime? LocalTransactionDate
		{
			get { return fields[13].IsNull ? null : (DateTime?)fields[13]; }
			set { fields[13].Data = value;}
		}

		/// <summary>
		/// Setter and Getter for Field Number 13 (Local Transaction Date)
		/// </summary>
		public string LocalTransactionDateString
		{
			get { return fields[13].IsNull ? null : fields[13].BuildASCII(); }
			set { fields[13].ParseASCII(value); }
		}

		/// <summary>
		/// Setter and Getter for Field Number 14 (Expiry Date)
		/// </summary>
		public DateTime? ExpiryDate
		{
			get { return fields[14].IsNull ? null : (DateTime?)fields[14]; }
			set { fields[14].Data = value; }
		}

		/// <summary>
		/// Setter and Getter for Field Number 14 (Expiry Date)
		/// </summary>
		public string ExpiryDateString
		{
			get { return fields[14].IsNull ? null : fields[14].BuildASCII(); }
			set { fields[14].ParseASCII(value); }
		}

		/// <summary>
		/// Setter and Getter for Field Number 15 (Settlement Date)
		/// </summary>
		public DateTime? SettlementDate
		{
			get { return fields[15].IsNull ? null : (DateTime?)fields[15]; }
			set { fields[15].Data = value; }
		}

		/// <summary>
		/// Setter and Getter for Field Number 15 (Settlement Date)
		/// </summary>
		public string SettlementDateString
		{
			get { return fields[15].IsNull ? null : fields[15].BuildASCII(); }
			set { fields[15].ParseASCII(value); }
		}

		/// <summary>
		/// Setter and Getter for Field Number 18 (Merchant Type Code)
		/// </summary>
		public int? MerchantTypeCode
		{
			get { return fields[18].IsNull ? null : (int?)fields[18]; }
			set { fields[18].Data = value; }
		}

		/// <summary>
		/// Setter and Getter for Field Number 18 (Merchant Type Code)
		/// </summary>
		public string MerchantTypeCodeString
		{
			get { return fields[18].IsNull ? null :fields[18].BuildASCII(); }
			set {fields[18].ParseASCII(value); }
		}

		/// <summary>
		/// Setter and Getter for Field Number 22 (POS Entry Mode)
		/// </summary>
		public int? POSEntryMode
		{
			get { return fields[22].IsNull ? null : (int?)fields[22]; }
			set { fields[22].Data = value; }
		}

		/// <summary>
		/// Setter and Getter for Field Number 22 (POS Entry Mode)
		/// </summary>
		public string POSEntryModeString
		{
			get { return fields[22].IsNull ? null : fields[22].BuildASCII(); }
			set { fields[22].ParseASCII(value); }
		}

		/// <summary>
		/// Setter and Getter for Field Number 23 (Card Sequence Number)
		/// </summary>
		public int? CardSequenceNumber
		{
			get { return fields[23].IsNull ? null : (int?)fields[23]; }
			set { fields[23].Data = value; }
		}

		/// <summary>
		/// Setter and Getter for Field Number 23 (Card Sequence Number)
		/// </summary>
		public string CardSequenceNumberString
		{
			get { return fields[23].IsNull ? null : fields[23].BuildASCII(); }
			set {fields[23].ParseASCII(value); }
		}

		/// <summary>
		/// Setter and Getter for Field Number 24 (Network International Identifier)
		/// </summary>
		public int? NII
		{
			get { return fields[24].IsNull ? null : (int?)fields[24]; }
			set { fields[24].Data = value; }
		}

		/// <summary>
		/// Setter and Getter for Field Number 24 (Network International Identifier)
		/// </summary>
		public string NIIString
		{
			get { return fields[24].IsNull ? null : fields[24].BuildASCII(); }
			set { fields[24].ParseASCII(value); }
		}

		/// <summary>
		/// Setter and Getter for Field Number 25 (POS Condition Code)
		/// </summary>
		public int? POSConditionCode
		{
			get { return fields[25].IsNull ? null : (int?)fields[25]; }
			set { fields[25].Data = value;}
		}

		/// <summary>
		/// Setter and Getter for Field Number 25 (POS Condition Code)
		/// </summary>
		public string POSConditionCodeString
		{
			get { return fields[25].IsNull ? null : fields[25].BuildASCII(); }
			set { fields[25].ParseASCII(value);}
		}

		/// <summary>
		/// Setter and Getter for Field Number 32 (Acquiring Institution ID Code)
		/// </summary>
		public MessageData AIIC
		{
			get { return fields[32].IsNull ? null :(MessageData)fields[32]; }
			set { fields[32].Data = value;}
		}

		/// <summary>
		/// Setter and Getter for Field Number 32 (Acquiring Institution ID Code String)
		/// </summary>
		public string AIICString
		{
			get { return fields[32].IsNull ? null :fields[32].BuildASCII(); }
			set { fields[32].ParseASCII(value);}
		}

		/// <summary>
		/// Setter and Getter for Field Number 33 (Forwarding Institution ID Code)
		/// </summary>
		public MessageData FIIC
		{
			get { return fields[33].IsNull ? null :(MessageData)fields[33]; }
			set { fields[33].Data = value;}
		}

		/// <summary>
		/// Setter and Getter for Field Number 33 (Forwarding Institution ID Code String)
		/// </summary>
		public string FIICString
		{
			get { return fields[33].IsNull ? null :fields[33].BuildASCII(); }
			set { fields[33].ParseASCII(value);}
		}


		/// <summary>
		/// Setter and Getter for Field Number 35 Tracker 2 Data
		/// </summary>
		public MessageData Track2Data
		{
			get { return fields[35].IsNull ? null :(MessageData)fields[35]; }
			set { fields[35].Data = value;}
		}

		/// <summary>
		/// Setter and Getter for Field Number 35 Tracker 2 Data
		/// </summary>
		public string Track2DataString
		{
			get { return fields[35].IsNull ? null :fields[35].BuildASCII(); }
			set { fields[35].ParseASCII(value);}
		}

		/// <summary>
		/// Setter and Getter for Field Number 37 (Retrieval Reference Number)
		/// </summary>
		public string RRN
		{
			get { return fields[37].IsNull ? null : (string)fields[37]; }
			set { fields[37].Data = value; }
		}

		/// <summary>
		/// Setter and Getter for Field Number 38 (Authorization ID Response)
		/// </summary>
		public string AuthIDResponse
		{
			get { return fields[38].IsNull ? null : (string)fields[38]; }
			set { fields[38].Data = value; }
		}

		/// <summary>
		/// Setter and Getter for Field Number 39 (Response Code)
		/// </summary>
		public string ResponseCode
		{
			get { return fields[39].IsNull ? null : (string)fields[39]; }
			set { fields[39].Data = value; }
		}

		/// <summary>
		/// Setter and Getter for Field Number 41 (Card Acceptor Terminal ID)
		/// </summary>
		public string CATID
		{
			get { return fields[41].IsNull ? null : (string)fields[41]; }
			set { fields[41].Data = value; }
		}

		/// <summary>
		/// Setter and Getter for Field Number 42 (Card Acceptor Identification Code)
		/// </summary>
		public string CAID
		{
			get { return fields[42].IsNull ? null : (string)fields[42]; }
			set { fields[42].Data = value; }
		}

		/// <summary>
		/// Setter and Getter for Field Number 43 (Card Acceptor Name/Location)
		/// </summary>
		public string CANL
		{
			get { return fields[43].IsNull ? null : (string)fields[43]; }
			set { fields[43].Data = value; }
		}

		/// <summary>
		/// Setter and Getter for Field Number 44 (Additional Response Data)
		/// </summary>
		public MessageData AdditionalResponseData
		{
			get { return fields[44].IsNull ? null :(MessageData)fields[44]; }
			set { fields[44].Data = value;}
		}

		/// <summary>
		/// Setter and Getter for Field Number 44 (Additional Response Data)
		/// </summary>
		public string AdditionalResponseDataString
		{
			get { return fields[44].IsNull ? null :fields[44].BuildASCII(); }
			set { fields[44].ParseASCII(value);}
		}

		/// <summary>
		/// Setter and Getter for Field Number 45 (Track 1 Data)
		/// </summary>
		public MessageData Track1Data
		{
			get { return fields[45].IsNull ? null :(MessageData)fields[45]; }
			set { fields[45].Data = value;}
		}

		/// <summary>
		/// Setter and Getter for Field Number 45 (Track 1 Data)
		/// </summary>
		public string Track1DataString
		{
			get { return fields[45].IsNull ? null :fields[45].BuildASCII(); }
			set { fields[45].ParseASCII(value);}
		}

		/// <summary>
		/// Setter and Getter for Field Number 47 (Additional National Data)
		/// </summary>
		public MessageData AdditionalNationalData
		{
			get { return fields[47].IsNull ? null :(MessageData)fields[47]; }
			set { fields[47].Data = value;}
		}

		/// <summary>
		/// Setter and Getter for Field Number 47 (Additional National Data)
		/// </summary>
		public string AdditionalNationalDataString
		{
			get { return fields[47].IsNull ? null :fields[47].BuildASCII(); }
			set { fields[47].ParseASCII(value); }
		}

		/// <summary>
		/// Setter and Getter for Field Number 48 (Additional Private Data)
		/// </summary>
		public MessageData AdditionalPrivateData
		{
			get { return fields[48].IsNull ? null :(MessageData)fields[48]; }
			set { fields[48].Data = value;}
		}

		/// <summary>
		/// Setter and Getter for Field Number 48 (Additional Private Data)
		/// </summary>
		public string AdditionalPrivateDataString
		{
			get { return fields[48].IsNull ? null :fields[48].BuildASCII(); }
			set { fields[48].ParseASCII(value);}
		}

		/// <summary>
		/// Setter and Getter for Field Number 49 (Transaction Currency Code)
		/// </summary>
		public string TransactionCurrencyCode
		{
			get { return fields[49].IsNull ? null : (string)fields[49];}
			set { fields[49].Data = value;}
		}

		/// <summary>
		/// Setter and Getter for Field Number 50 (Settlement Currency Code)
		/// </summary>
		public string SettlementCurrencyCode
		{
			get { return fields[50].IsNull ? null : (string)fields[50]; }
			set {fields[50].Data = value; }
		}

		/// <summary>
		/// Setter and Getter for Field Number 52 (PIN Data)
		/// </summary>
		public MessageData PINData
		{
			get { return fields[52].IsNull ? null : (MessageData)fields[52]; }
			set { fields[52].Data = value; }
		}

		/// <summary>
		/// Setter and Getter for Field Number 52 (PIN Data String)
		/// </summary>
		public string PINDataString
		{
			get { return fields[52].IsNull ? null : fields[52].BuildASCII(); }
			set { fields[52].ParseASCII(value); }
		}

		/// <summary>
		/// Setter and Getter for Field Number 53 (Security Control Information)
		/// </summary>
		public MessageData SecurityControlInformation
		{
			get { return fields[53].IsNull ? null : (MessageData)fields[53];}
			set { fields[53].Data = value; }
		}

		/// <summary>
		/// Setter and Getter for Field Number 53 (Security Control Information)
		/// </summary>
		public string SecurityControlInformationString
		{
			get { return fields[53].IsNull ? null : fields[53].BuildASCII(); }
			set { fields[53].ParseASCII(value);}
		}

		/// <summary>
		/// Setter and Getter for Field Number 54 (Additional Amounts)
		/// </summary>
		public MessageData AdditionalAmounts
		{
			get { return fields[54].IsNull ? null :(MessageData)fields[54]; }
			set { fields[54].Data = value;}
		}

		/// <summary>
		/// Setter and Getter for Field Number 54 (Additional Amounts)
		/// </summary>
		public string AdditionalAmountsString
		{
			get { return fields[54].IsNull ? null :fields[54].BuildASCII(); }
			set { fields[54].ParseASCII(value);}
		}

		/// <summary>
		/// Setter and Getter for Field Number 57 (Cash Amount)
		/// Prefix part of the Field used for Cash Amount Message
		/// </summary>
		public decimal? CashAmount
		{
			get { return fields[57].IsNull ? null :(decimal?)fields[57];}
			set { fields[57].Data = value;}
		}

		/// <summary>
		/// Setter and Getter for Field Number 57 (Cash Amount) 
		/// Prefix part of the Field used for Cash Amount Message
		/// </summary>
		public string CashAmountString
		{
			get { return fields[57].IsNull ? null :fields[57].BuildASCII(); }
			set { fields[57].ParseASCII(value);}
		}

		/// <summary>
		/// Setter and Getter for Field Number 60 (Private Data 60)
		/// </summary>
		public MessageData PrivateData60
		{
			get { return fields[60].IsNull ? null :(MessageData)fields[60]; }
			set { fields[60].Data = value;}
		}

		/// <summary>
		/// Setter and Getter for Field Number 60 (Private Data) 
		/// </summary>
		public string PrivateData60String
		{
			get { return fields[60].IsNull ? null :fields[60].BuildASCII(); }
			set { fields[60].ParseASCII(value); }
		}
			 
		/// <summary>
		/// Setter and Getter for Field Number 61 (Private Data 61)
		/// </summary>
		public MessageData PrivateData61
		{
			get { return fields[61].IsNull ? null :(MessageData)fields[61]; }
			set { fields[61].Data = value;}
		}

		/// <summary>
		/// Setter and Getter for Field Number 61 (Private Data) 
		/// </summary>
		public string PrivateData61String
		{
			get { return fields[61].IsNull ? null :fields[61].BuildASCII(); }
			set { fields[61].ParseASCII(value);}
		}
			 
		/// <summary>
		/// Setter and Getter for Field Number 62 (Private Data 62)
		/// </summary>
		public MessageData PrivateData62
		{
			get { return fields[62].IsNull ? null :(MessageData)fields[62]; }
			set { fields[62].Data = value;}
		}

		/// <summary>
		/// Setter and Getter for Field Number 62 (Private Data) 
		/// </summary>
		public string PrivateData62String
		{
			get { return fields[62].IsNull ? null :fields[62].BuildASCII(); }
			set { fields[62].ParseASCII(value);}
		}
			 
		/// <summary>
		/// Setter and Getter for Field Number 63 (Private Data 63)
		/// </summary>
		public MessageData PrivateData63
		{
			get { return fields[63].IsNull ? null :(MessageData)fields[63]; }
			set { fields[63].Data = value;}
		}

		/// <summary>
		/// Setter and Getter for Field Number 63 (Private Data) 
		/// </summary>
		public string PrivateData63String
		{
			get { return fields[63].IsNull ? null :fields[63].BuildASCII(); }
			set { fields[63].ParseASCII(value);}
		}

		/// <summary>
		/// Setter and Getter for Field Number 64 (MAC)
		/// </summary>
		public MessageData MAC
		{
			get { return mac ?? (fields[64].IsNull ? null :(MessageData)fields[64]); }
			set { mac = value; }
		}

		/// <summary>
		/// Setter and Getter for Field Number 64 (MAC)
		/// </summary>
		public string MACString
		{
			get { return fields[64].IsNull ? null :fields[64].BuildASCII(); }
			set { fields[64].ParseASCII(value);}
		}


		/// <summary>
		/// Setter and Getter for Field Number 70 (Network Management Code)
		/// </summary>
		public int? NMIC		
		{
			get { return fields[70].IsNull ? null : (int?)fields[70];}
			set 
			{
				fields[70].Data = value;
				extendedBitmap = true;
			}
		}

		/// <summary>
		/// Setter and Getter for Field Number 70 (Network Management Code)
		/// </summary>
		public string NMICString
		{
			get { return fields[70].IsNull ? null : fields[70].BuildASCII();}
			set { fields[70].ParseASCII(value); extendedBitmap = true; }
		}
			
		/// <summary>
		/// Setter and Getter for Field Number 71 (Message Number)
		/// </summary>
		public int? MessageNumber
		{
			get { return fields[71].IsNull ? null : (int?)fields[71];}
			set
			{
				fields[71].Data = value;
				extendedBitmap = true;
			}
		}

		/// <summary>
		/// Setter and Getter for Field Number 71 (Message Number)
		/// </summary>
		public string MessageNumberString
		{
			get { return fields[71].IsNull ? null : fields[71].BuildASCII(); }
			set { fields[71].ParseASCII(value); extendedBitmap = true; }
		}

		/// <summary>
		/// Setter and Getter for Field Number 72 (Last Message Number)
		/// </summary>
		public int? LastMessageNumber
		{
			get { return fields[72].IsNull ? null : (int?)fields[72]; }
			set
			{
				fields[72].Data = value;
				extendedBitmap = true;
			}
		}

		/// <summary>
		/// Setter and Getter for Field Number 72 (Last Message Number String)
		/// </summary>
		public string LastMessageNumberString
		{
			get { return fields[72].IsNull ? null : fields[72].BuildASCII();}
			set { fields[72].ParseASCII(value); extendedBitmap = true; }
		}

		/// <summary>
		/// Setter and Getter for Field Number 90 (Original Data Elements)
		/// </summary>
		public MessageData OriginalDataElements
		{
			get { return fields[90].IsNull ? null : (MessageData)fields[90];}
			set 
			{
				fields[90].Data = value;
				extendedBitmap = true;
			}
		}

		/// <summary>
		/// Setter and Getter for Field Number 90 (Original Data Elements String)
		/// </summary>
		public string OriginalDataElementsString
		{
			get { return fields[90].IsNull ? null : fields[90].BuildASCII();}
			set { fields[90].ParseASCII(value); extendedBitmap = true; }
		}

		/// <summary>
		/// Setter and Getter for Field Number 100 (Receiving Institution Id Code)
		/// </summary>
		public MessageData RIIC
		{
			get { return fields[100].IsNull ? null :(MessageData)fields[100]; }
			set 
			{
				fields[100].Data = value;
				extendedBitmap = true;
			}
		}

		/// <summary>
		/// Setter and Getter for Field Number 100 (Receiving Institution Id Code)
		/// </summary>
		public string RIICString
		{
			get { return fields[100].IsNull ? null :fields[100].BuildASCII(); }
			set { fields[100].ParseASCII(value); extendedBitmap = true; }
		}
			 
		/// <summary>
		/// Setter and Getter for Field Number 101 (File name i.e. SYS, SH1, SH2)
		/// </summary>
		public MessageData FileName
		{
			get { return fields[101].IsNull ? null :(MessageData)fields[101]; }
			set 
			{
				fields[101].Data = value;
				extendedBitmap = true;
			}
		}

		/// <summary>
		/// Setter and Getter for Field Number 101 (File name i.e. SYS, SH1, SH2)
		/// </summary>
		public string FileNameString
		{
			get { return fields[101].IsNull ? null :fields[101].BuildASCII(); }
			set { fields[101].ParseASCII(value); extendedBitmap = true; }
		}			 

		/// <summary>
		/// Setter and Getter for Field Number 127 (Private Data 127)
		/// </summary>
		public MessageData PrivateData127
		{
			get { return fields[127].IsNull ? null :(MessageData)fields[127]; }
			set 
			{
				fields[127].Data = value;
				extendedBitmap = true;
			}
		}

		/// <summary>
		/// Setter and Getter for Field Number 127 (Private Data 127) 
		/// </summary>
		public string PrivateData127String
		{
			get { return fields[127].IsNull ? null :fields[127].BuildASCII(); }
			set { fields[127].ParseASCII(value); extendedBitmap = true; }
		}

		/// <summary>
		/// Getter for the Raw Message Data
		/// </summary>
		public MessageData RawData
		{
			get { return rawData; }
		}

		/// <summary>
		/// Getter and Setter for the flag to determine if the 
		/// message should be sent/recieved in ascii or binary.
		/// </summary>
		public bool ASCIIOnly
		{
			get { return this.asciiOnly;}
			set { this.asciiOnly = value;}
		}		

        /// <summary>
        /// Gets or sets the Host ID (Destination of the Message)
        /// </summary>
        public string HostID
        {
            get { return _HostID; }
            set { _HostID = value; }
        }

        /// <summary>
        /// Gets or sets the Stream ID (source of Message)
        /// </summary>
        public string StreamID
        {
            get { return _StreamID; }
            set { _StreamID = value; }
        }

        /// <summary>
        /// Gets or sets the Licence Key
        /// </summary>
        public string LicenseKey
        {
            get { return _LicenseKey; }
            set { _LicenseKey = value; }
        }

        /// <summary>
        /// Getter and Setter for the flag to determine if the 
        /// Field length and identifier for alpha and numeric.
        /// </summary>
        public bool ASCIIVariableLengthForAlphaNumeric
        {
            get { return _ASCIIVariableLengthForAlphaNum; }
            set { _ASCIIVariableLengthForAlphaNum = value; }
        }
	}
}
