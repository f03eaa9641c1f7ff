/*
 * Names the kinds of link header an AS2805 message may carry, or none.
 */
namespace LANTARIX.MessageFormat
{
	public enum AS2805HeaderType
	{
		None = 0,
		TPDU = 1,
		CLNP = 2,
	}
}
