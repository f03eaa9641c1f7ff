using System;
using Microsoft.Extensions.Logging;
using TraceRecord = LANTARIX.Util.TraceRecord;

namespace LANTARIX.WebAPI.Logging
{
    public static class LoggerExtensions
    {
        /// <summary>
        /// Logs the record's message and exception at error level. The trace delegate runs only
        /// when error logging is enabled.
        /// </summary>
        public static void ErrorEx(this ILogger logger, Action<TraceRecord> traceAction)
        {
            if (!logger.IsEnabled(LogLevel.Error))
                return;

            var record = new TraceRecord();
            traceAction(record);
            logger.LogError(record.Exception, "{Message}", record.Message);
        }
    }
}
