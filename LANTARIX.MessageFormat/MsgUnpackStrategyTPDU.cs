/*
 * Takes a fixed 5-byte TPDU header off the front of a payload's data and records it as header
 * bytes. The rest becomes the new data, which goes to an optional inner unpack strategy. Clone
 * deep-copies that inner chain.
 */
namespace LANTARIX.MessageFormat
{
	using System;
	using System.Collections.Generic;
	using LANTARIX.Util;

	public class MsgUnpackStrategyTPDU : IMsgUnpackStrategy, ICloneable
	{
		private IMsgUnpackStrategy _child;

		public MsgUnpackStrategyTPDU() : this(null)
		{
		}

		public MsgUnpackStrategyTPDU(IMsgUnpackStrategy child)
		{
			_child = child;
		}

		#region IMsgUnpackStrategy Members

		IMsgUnpackStrategy IMsgUnpackStrategy.Child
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

		List<MsgStrategyPayload> IMsgUnpackStrategy.Unpack(MsgStrategyPayload msg)
		{
			// Data of 5 bytes or fewer has no body after the header, so no payload is returned.
			if (msg.Data.Length <= 5)
			{
				return new List<MsgStrategyPayload>();
			}

			msg.AddHeaderSuffix(msg.Data, 0, 5);

			// The body is copied to a new array and replaces msg.Data. The same payload object is
			// then passed on.
			byte[] dataPortion = new byte[msg.Data.Length - 5];
			Buffer.BlockCopy(msg.Data, 5, dataPortion, 0, dataPortion.Length);
			msg.Data = dataPortion;

			if (_child != null)
			{
				return _child.Unpack(msg);
			}
			else
			{
				return new List<MsgStrategyPayload>(1) { msg };
			}
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Cloned rather than shared, so the copy's chain can be changed on its own.
		/// </summary>
		object ICloneable.Clone()
		{
			MsgUnpackStrategyTPDU ret = new MsgUnpackStrategyTPDU();

			if (_child != null)
			{
				ret._child = (IMsgUnpackStrategy)_child.Clone();
			}
			return ret;
		}

		#endregion
	}
}
