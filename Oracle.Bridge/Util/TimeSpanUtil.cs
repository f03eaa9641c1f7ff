using System;

namespace Oracle.Bridge.Util
{
    internal static class TimeSpanUtil
    {
        // This method define timeout for transaction
        internal static TimeSpan GetDefaultTimeout()
        {
            // Fixed three-minute transaction timeout.
            return TimeSpan.FromMinutes(3);
        }
    }
}
