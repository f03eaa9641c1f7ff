/*
 * Contract for an async link to an EFT server host: connect by host, port, SSL and keep-alive
 * flags, write requests, read responses, and raise log events.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using LANTARIX.Util;

namespace LANTARIX.EFTServer
{
    public interface IEFTServerIPAsync : IDisposable
    {
        Task<bool> ConnectAsync(string hostName, int hostPort, bool useSSL, bool keepAlive);

        bool Disconnect();

        /// <summary>
        /// Unless a caller passes it, the compiler fills member with the calling member's name.
        /// </summary>
        Task<bool> WriteRequestAsync(EFTServerMessage request, [CallerMemberName]string member = "");

        Task<EFTServerMessage> ReadResponseAsync();

        Task<EFTServerMessage> ReadResponseAsync(CancellationToken cancellationToken);

        Task<T> ReadResponseAsync<T>(CancellationToken cancellationToken) where T : EFTServerMessage;

        event EventHandler<LogEventArgs> OnLog;

        string HostName { get; }

        int HostPort { get; }

        bool UseSSL { get; }

        bool UseKeepAlive { get; }

        bool IsConnected { get; set; }

        LogLevel LogLevel { get; set; }
    }
}
