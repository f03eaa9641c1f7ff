using System;

namespace LANTARIX.Util
{
	/// <summary>
	/// Ordered from least to most verbose: a source logs a record when its own level is at least
	/// the record's level.
	/// </summary>
	public enum LogLevel
	{
		Error,
		Info,
		Debug
	}

	public class LogEventArgs : EventArgs
	{
		public LogLevel LogLevel { get; set; }

		public string Message { get; set; }

		public Exception Exception { get; set; }
	}

	/// <summary>
	/// Filled by a trace delegate only when the record will be logged.
	/// </summary>
	public class TraceRecord
	{
		public LogLevel Level { get; set; }

		public string Message { get; set; }

		public Exception Exception { get; set; }

		public void Set(string message)
		{
			Message = message;
		}

		public void Set(string message, Exception exception)
		{
			Message = message;
			Exception = exception;
		}
	}
}
