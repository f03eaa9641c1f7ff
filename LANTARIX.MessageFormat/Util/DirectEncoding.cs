using System.Text;

namespace LANTARIX.Util
{
	/// <summary>
	/// Maps each char from 0 to 255 to the byte of the same value and back.
	/// </summary>
	public static class DirectEncoding
	{
		public static readonly Encoding DIRECT = Encoding.Latin1;
	}
}
