/*
 * Chooses how a message length prefix is laid out: its width, byte order or digit form, and
 * whether the length counts the prefix itself; htCLNP reads a CLNP header instead.
 */
namespace LANTARIX.MessageFormat
{
	public enum MsgFuseHeaderType
	{
		ht2ByteHighLow = 0,
		ht2ByteLowHigh,
		ht2ByteBCDLength,
		ht2ByteAsciiLength,
		ht4ByteAsciiLength,
		ht2ByteHighLowLengthIncludesHeader,
		ht2ByteLowHighLengthIncludesHeader,
		ht2ByteBCDLengthIncludesHeader,
		ht2ByteAsciiLengthIncludesHeader,
		ht4ByteAsciiLengthIncludesHeader,
		htCLNP
	}
}
