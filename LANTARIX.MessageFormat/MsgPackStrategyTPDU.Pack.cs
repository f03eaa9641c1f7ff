namespace LANTARIX.MessageFormat
{
	using System.Collections.Generic;
	using LANTARIX.Util;

	public partial class MsgPackStrategyTPDU
	{
		#region IMsgPackStrategy Members
		/// <summary>
		/// Prefixes each payload with the 5-byte TPDU header: 0x60, then the destination and the
		/// source NII, each as 4 BCD digits in two bytes.
		/// </summary>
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
				byte[] header = new byte[5];
				header[0] = 0x60;
				Conversions.BinToBcd(_destNii, header, 1, 4);
				Conversions.BinToBcd(_sourceNii, header, 3, 4);
				m.AddHeaderPrefix(header);
			}

			return ret;
		}
		#endregion
	}
}
