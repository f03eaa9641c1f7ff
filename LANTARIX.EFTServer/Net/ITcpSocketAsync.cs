using System;
using System.Threading;
using System.Threading.Tasks;
using LANTARIX.Util;

namespace LANTARIX.Net
{
    public interface ITcpSocketAsync
    {
        Task ConnectAsync(string hostName, int hostPort, bool keepAlive);

        bool IsConnected { get; }

        /// <summary>
        /// Returns the number of bytes read into buffer, 0 when the peer has closed the connection.
        /// A cancelled read throws TaskCanceledException and leaves the connection open.
        /// </summary>
        Task<int> ReadResponseAsync(byte[] buffer, CancellationToken cancellationToken);

        /// <summary>
        /// Sends the string one byte per char (DirectEncoding).
        /// </summary>
        Task WriteRequestAsync(string request);

        void Close();

        LogLevel LogLevel { get; set; }

        event EventHandler<LogEventArgs> OnLog;
    }
}
