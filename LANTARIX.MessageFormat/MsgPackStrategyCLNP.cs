/*
 * Puts a CLNP header carrying a source and destination address on each payload. Any inner pack
 * strategy runs first, so this header is placed in front of the headers the inner steps added.
 * Clone copies the addresses and deep-copies the whole inner chain.
 */
namespace LANTARIX.MessageFormat
{
	using System;
	using System.Collections.Generic;
	using LANTARIX.Util;

	public class MsgPackStrategyCLNP : IMsgPackStrategy, ICloneable
	{
		private IMsgPackStrategy _child;
		private string _sourceAddress;
		private string _destinationAddress;
		
		/// <summary>
		/// Empty addresses and no inner step; the addresses can be set later through the
		/// properties.
		/// </summary>
		public MsgPackStrategyCLNP()
			: this("", "", null)
		{
		}

		public MsgPackStrategyCLNP(string sourceAddress, string destinationAddress, IMsgPackStrategy child)
		{
			_sourceAddress = sourceAddress;
			_destinationAddress = destinationAddress;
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
                // Each payload gets its own header object, so a later payload never reuses state
                // from an earlier one.
                CLNPHeader h = new CLNPHeader();
				h.Source = _sourceAddress;
				h.Destination = _destinationAddress;
				// The length counts the headers that inner strategies have already added.
				m.AddHeaderPrefix(h.Pack(m.Length));
			}

			return ret;
		}
		#endregion

		#region Public properties
		public string SourceAddress
		{
			get { return _sourceAddress; }
			set { _sourceAddress = value; }
		}

		public string DestinationAddress
		{
			get { return _destinationAddress; }
			set { _destinationAddress = value; }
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
		/// The inner chain is cloned rather than shared, so a change to the copy's child leaves
		/// this instance alone.
		/// </summary>
		object ICloneable.Clone()
		{
			MsgPackStrategyCLNP ret = new MsgPackStrategyCLNP
			{
				SourceAddress = _sourceAddress,
				DestinationAddress = _destinationAddress
			};

			if (_child != null)
			{
				ret._child = (IMsgPackStrategy)_child.Clone();
			}
			return ret;
		}

		#endregion
	}
}
