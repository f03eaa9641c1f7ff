/*
 * Cuts a stream of received chunks into complete length-prefixed messages. When a message is split
 * across chunks, its start is kept between calls until a timeout runs out. Unpack first joins any
 * held-over bytes to the new chunk. It then walks the buffer, using ReadHeader to decode each
 * prefix by header type. Each complete frame becomes a payload and goes to the child, or is
 * returned if there is no child. The buffer, flag and timestamp carry over from call to call, so
 * one instance serves one ordered stream.
 */
namespace LANTARIX.MessageFormat
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using LANTARIX.Util;

	public class MsgUnpackStrategyMsgFuse : IMsgUnpackStrategy, ICloneable
	{
		private IMsgUnpackStrategy _child;
		private MsgFuseHeaderType _headerType;
		/// <summary>
		/// The bytes being parsed. After an incomplete call it holds the unfinished frame, starting
		/// at its header.
		/// </summary>
		private byte[] _msgBuf;
		private bool _expectMoreData;
		/// <summary>
		/// The Environment.TickCount value taken when waiting for more data began; 0 means no wait
		/// has started.
		/// </summary>
		private int _expectMoreDataTimestamp;
		private int _splitMsgTimeoutMSecs;
		
		public MsgUnpackStrategyMsgFuse(MsgFuseHeaderType headerType)
			: this(headerType, null)
		{
		}

		public MsgUnpackStrategyMsgFuse(MsgFuseHeaderType headerType, IMsgUnpackStrategy child)
		{
			_headerType = headerType;
			_child = child;
			_expectMoreData = false;
			_expectMoreDataTimestamp = 0;
			_msgBuf = null;
			// Split messages are joined only if the next chunk arrives within 1000 ms.
			_splitMsgTimeoutMSecs = 1000;
		}

		/// <summary>
		/// Sets where the header and data lie at offset and how long they are. Returns false when
		/// the prefix is not all present, cannot be parsed, or gives a negative data length.
		/// </summary>
		private bool ReadHeader(byte[] b, int offset, ref int headerLength, ref int dataOffset, ref int dataLength)
		{
			int intHeader = 0;
			switch (_headerType)
			{
				case MsgFuseHeaderType.ht2ByteHighLowLengthIncludesHeader:
					if (offset + 2 > b.Length)
					{
						return false;
					}
					// Big-endian total that counts the prefix. For example, 0x01 0x2C gives 300,
					// meaning 298 data bytes starting at offset+2.
					intHeader = b[offset] * 256 + b[offset + 1];
					headerLength = 2;
					dataOffset = offset + 2;
					dataLength = intHeader - headerLength;
					return dataLength >= 0;
                        
				case MsgFuseHeaderType.ht2ByteLowHighLengthIncludesHeader:
					if (offset + 2 > b.Length)
					{
						return false;
					}
					intHeader = b[offset + 1] * 256 + b[offset];
					headerLength = 2;
					dataOffset = offset + 2;
					dataLength = intHeader - headerLength;
					return dataLength >= 0;

				case MsgFuseHeaderType.ht2ByteHighLow:
					if (offset + 2 > b.Length)
					{
						return false;
					}
					intHeader = b[offset] * 256 + b[offset + 1];
					headerLength = 2;
					dataOffset = offset + 2;
					// In the plain variants the prefix already holds the data length, so it can
					// never be negative.
					dataLength = intHeader;
					return true;

				case MsgFuseHeaderType.ht2ByteLowHigh:
					if (offset + 2 > b.Length)
					{
						return false;
					}
					intHeader = b[offset + 1] * 256 + b[offset];
					headerLength = 2;
					dataOffset = offset + 2;
					dataLength = intHeader;
					return true;

				case MsgFuseHeaderType.ht4ByteAsciiLengthIncludesHeader:
					if (offset + 4 > b.Length)
					{
						return false;
					}
					byte[] bLength = new byte[4];
					Buffer.BlockCopy(b, offset, bLength, 0, 4);
					// An ASCII prefix of "0100" gives 100, so the data is 96 bytes. Text that does
					// not parse makes the method return false.
					bool retVal = Int32.TryParse(DirectEncoding.DIRECT.GetString(bLength), out intHeader);
					headerLength = 4;
					dataOffset = offset + 4;
					dataLength = intHeader - headerLength;
					return retVal && dataLength >= 0;

				case MsgFuseHeaderType.htCLNP:
					CLNPHeader h = new CLNPHeader();
					if (!h.Unpack(b, offset))
					{
						return false;
					}
					else
					{
						headerLength = h.HeaderLength;
						dataOffset = offset + headerLength;
						// The CLNP header's own fields give both lengths; a header length of 0 is
						// rejected below.
						dataLength = h.MessageLength - h.HeaderLength;
					}
					return headerLength > 0 && dataLength >= 0;
			}

			// Header types with no case here never read a header, so Unpack keeps its whole buffer
			// waiting for more data.
			return false;
		}

		/// <summary>
		/// Returns 0 when no wait is active, or when the tick counter is below the stored value, as
		/// happens after it wraps around.
		/// </summary>
		private int GetTimeElapsedSinceExpectingMoreData()
		{
			if (_expectMoreDataTimestamp == 0)
			{
				return 0;
			}
			else if (Environment.TickCount < _expectMoreDataTimestamp)
			{
				return 0;
			}
			else
			{
				return Environment.TickCount - _expectMoreDataTimestamp;
			}
		}

		#region IMsgUnpackStrategy Members
		public List<MsgStrategyPayload> Unpack(MsgStrategyPayload msg)
		{
			List<MsgStrategyPayload> ret = new List<MsgStrategyPayload>();

			int headerLength, dataOffset, dataLength;
			
			// Held-over bytes are joined to the new chunk only while the wait is within the
			// timeout. Otherwise they are dropped and the new chunk is parsed alone.
			if ((_expectMoreData) && (GetTimeElapsedSinceExpectingMoreData() < _splitMsgTimeoutMSecs))
			{
				// we are expecting more data and the there
				// has not been a timeout delay 
				byte[] b = new byte[_msgBuf.Length + msg.Data.Length];
				Buffer.BlockCopy(_msgBuf, 0, b, 0, _msgBuf.Length);
				Buffer.BlockCopy(msg.Data, 0, b, _msgBuf.Length, msg.Data.Length);
				_msgBuf = b;
				// The timestamp is kept, so the timeout runs from the first partial chunk of a
				// message, not the latest one. The flag is set again below if the joined buffer is
				// still incomplete.
				_expectMoreData = false;
			}
			else
			{ // time out
				_expectMoreDataTimestamp = 0;
				_msgBuf = msg.Data;
			}
			
			dataLength = 0;
			dataOffset = 0;
			int headerOffset = 0;
			headerLength = 0;
			while (dataOffset < _msgBuf.Length)
			{
				headerOffset = dataOffset;
				// A frame is taken only if its header can be read and all of its data is in the
				// buffer. For example, with ht2ByteHighLow, 0x00 0x0A needs 12 bytes from
				// headerOffset.
				if (ReadHeader(_msgBuf, headerOffset, ref headerLength, ref dataOffset, ref dataLength) &&
					(_msgBuf.Length) >= (dataLength + dataOffset))
				{ // enough data to assemble a complete message
					if (_child != null)
					{
						// Header and data are slices of the same buffer, not copies.
						ret.AddRange(_child.Unpack(new MsgStrategyPayload(_msgBuf, headerOffset, headerLength, _msgBuf, dataOffset, dataLength)));
					}
					else
					{
						ret.Add(new MsgStrategyPayload(_msgBuf, headerOffset, headerLength, _msgBuf, dataOffset, dataLength));
					}
					// Moves to the start of the next frame's prefix.
					dataOffset = dataOffset + dataLength;
				}
				else
				{ // only found partial message, or not enough data for complete header
					// Either is held over, from its header's first byte, and joined to the next
					// call's data.
					_expectMoreData = true;
					// A partial message after a complete one starts its own timeout.
					if (_expectMoreDataTimestamp == 0 || headerOffset > 0)
					{
						_expectMoreDataTimestamp = Environment.TickCount;
					}
					// Drops the frames already delivered so the held bytes begin at the partial
					// header. If headerOffset is 0, the buffer is already in that form.
					if (headerOffset > 0)
					{ // get rid of data
						byte[] b = new byte[_msgBuf.Length - headerOffset];
						Buffer.BlockCopy(_msgBuf, headerOffset, b, 0, _msgBuf.Length - headerOffset);
						_msgBuf = b;
					}
					break;
				}

			}

			return ret;
		}
		#endregion

		#region Public properties
		public int SplitMsgTimeoutMSecs
		{
			get { return _splitMsgTimeoutMSecs; }
			set { _splitMsgTimeoutMSecs = value; }
		}
		#endregion

		#region IMsgUnpackStrategy Members

		public IMsgUnpackStrategy Child
		{
			get
			{
				return _child;
			}
			set
			{
				_child = value;
			}
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Only the header type and the inner chain are copied. The clone starts with no held bytes
		/// and the default 1000 ms timeout.
		/// </summary>
		object ICloneable.Clone()
		{
			MsgUnpackStrategyMsgFuse ret = new MsgUnpackStrategyMsgFuse(this._headerType);

			if (_child != null)
			{
				ret._child = (IMsgUnpackStrategy)_child.Clone();
			}
			return ret;
		}

		#endregion
	}
}
