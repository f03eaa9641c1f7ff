/*
 * A cloneable unpacking step that can hand its results to an inner step set through Child, and
 * returns the payloads it recovers as a list.
 */
namespace LANTARIX.MessageFormat
{
	using System;
	using System.Collections.Generic;

	public interface IMsgUnpackStrategy : ICloneable
	{
		List<MsgStrategyPayload> Unpack(MsgStrategyPayload msg);

		IMsgUnpackStrategy Child { get; set; }
	}
}
