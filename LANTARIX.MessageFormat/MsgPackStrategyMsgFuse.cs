/*
 * Puts a length prefix in front of each payload, choosing the layout from a MsgFuseHeaderType. Any
 * inner pack strategy runs first, so its headers are counted in the length and this prefix ends up
 * in front of them. Unpacking is done by MsgUnpackStrategyMsgFuse with the same header type.
 */
namespace LANTARIX.MessageFormat
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using LANTARIX.Util;

	public class MsgPackStrategyMsgFuse : IMsgPackStrategy, ICloneable
	{
		private IMsgPackStrategy _child;
		private MsgFuseHeaderType _headerType;

		public MsgPackStrategyMsgFuse(MsgFuseHeaderType headerType)
			: this(headerType, null)
		{
		}

		public MsgPackStrategyMsgFuse(MsgFuseHeaderType headerType, IMsgPackStrategy child)
		{
			_headerType = headerType;
			_child = child;
		}

		#region IMsgPackStrategy Members
		List<MsgStrategyPayload> IMsgPackStrategy.Pack(MsgStrategyPayload msg)
		{
			List<MsgStrategyPayload> ret;

			if (_child != null)
			{
				ret = _child.Pack(msg);
			}
			else
			{
				ret = new List<MsgStrategyPayload>() { msg };
			}

			// encode header
			foreach (MsgStrategyPayload m in ret)
			{
				// When these cases read m.Length, it already counts the new 2-byte prefix. So the
				// IncludesHeader variants store that length as it is, and the plain variants
				// subtract 2.
				switch (_headerType)
				{
					// Big-endian total length. For example, 298 bytes plus the prefix gives 300,
					// which is stored as 0x01 0x2C.
					case MsgFuseHeaderType.ht2ByteHighLowLengthIncludesHeader:
						m.AddHeaderPrefix(new byte[2]);
						m.Header[0] = (byte)((m.Length) / 256);
						m.Header[1] = (byte)((m.Length) % 256);
						break;

					case MsgFuseHeaderType.ht2ByteLowHighLengthIncludesHeader:
						m.AddHeaderPrefix(new byte[2]);
						m.Header[1] = (byte)((m.Length) / 256);
						m.Header[0] = (byte)((m.Length) % 256);
						break;

					// Only the bytes after the prefix are counted. With 300 bytes in total, 298 is
					// stored as 0x01 0x2A.
					case MsgFuseHeaderType.ht2ByteHighLow:
						m.AddHeaderPrefix(new byte[2]);
						m.Header[0] = (byte)((m.Length - 2) / 256);
						m.Header[1] = (byte)((m.Length - 2) % 256);
						break;

					case MsgFuseHeaderType.ht2ByteLowHigh:
						m.AddHeaderPrefix(new byte[2]);
						m.Header[1] = (byte)((m.Length - 2) / 256);
						m.Header[0] = (byte)((m.Length - 2) % 256);
						break;

					case MsgFuseHeaderType.ht4ByteAsciiLengthIncludesHeader:
						// The length is read before the 4-byte prefix is added, so 4 is added by
						// hand. For example, 96 bytes are written as the text "0100".
						int len = m.Length + 4;
						m.AddHeaderPrefix(DirectEncoding.DIRECT.GetBytes(len.ToString("D4")));
						break;
					case MsgFuseHeaderType.ht2ByteBCDLength:
						break;
					case MsgFuseHeaderType.ht2ByteAsciiLength:
						break;
					case MsgFuseHeaderType.ht4ByteAsciiLength:
						break;

				}
			}

			return ret;
		}
		#endregion

		#region Public properties
		public MsgFuseHeaderType HeaderType
		{
			get { return _headerType; }
			set { _headerType = value; }
		}
		#endregion

		#region IMsgPackStrategy Members

		IMsgPackStrategy IMsgPackStrategy.Child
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
		/// Copies the header type and deep-copies the inner chain.
		/// </summary>
		object ICloneable.Clone()
		{
			MsgPackStrategyMsgFuse ret = new MsgPackStrategyMsgFuse(this._headerType);

			if (_child != null)
			{
				ret._child = (IMsgPackStrategy)_child.Clone();
			}
			return ret;
		}

		#endregion
	}
}
