/*
 * A cloneable packing step that can wrap an inner step set through Child, and returns the payloads
 * it produces as a list.
 */
namespace LANTARIX.MessageFormat
{
	using System;
	using System.Collections.Generic;

	public interface IMsgPackStrategy : ICloneable
	{
		List<MsgStrategyPayload> Pack(MsgStrategyPayload msg);

		IMsgPackStrategy Child { get; set; }
	}
}
