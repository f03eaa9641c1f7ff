/*
 * Holds a source and a destination NII value and an optional inner pack strategy. Clone copies
 * both values and deep-copies the inner chain.
 */
namespace LANTARIX.MessageFormat
{
	using System;
	using LANTARIX.Util;

	public partial class MsgPackStrategyTPDU : IMsgPackStrategy, ICloneable
	{
		private IMsgPackStrategy _child;
		private int _sourceNii;
		private int _destNii;
				
		/// <summary>
		/// Defaults to NII values of 0 and no inner step.
		/// </summary>
		public MsgPackStrategyTPDU() : this(0, 0, null)
		{
		}

		public MsgPackStrategyTPDU(int sourceNii, int destNii, IMsgPackStrategy child)
		{
			_sourceNii = sourceNii;
			_destNii = destNii;
			_child = child;
		}

		#region Public properties
		public int SourceNii
		{
			get { return _sourceNii; }
			set { _sourceNii = value; }
		}

		public int DestNii
		{
			get { return _destNii; }
			set { _destNii = value; }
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
		/// The child is cloned rather than shared, so the copy can be changed without touching this
		/// instance.
		/// </summary>
		object ICloneable.Clone()
		{
			MsgPackStrategyTPDU ret = new MsgPackStrategyTPDU(this.SourceNii, this.DestNii, null);

			if (_child != null)
			{
				ret._child = (IMsgPackStrategy)_child.Clone();
			}
			return ret;
		}

		#endregion
	}
}
