/*
 * Gives a StringBuilder a Substring that copies just the requested part of its text.
 */
using System.Text;

namespace LANTARIX.Util
{
	public static class StringBuilderExtensions
	{
		public static string Substring(this StringBuilder sb, int startIndex, int length)
		{
			return sb.ToString(startIndex, length);
		}
	}
}
