using System;

namespace LANTARIX.Util
{
	/// <summary>
	/// A connection could not be made, or was lost.
	/// </summary>
	public class ConnectionException : Exception
	{
		public ConnectionException(string message) : base(message)
		{
		}

		public ConnectionException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
