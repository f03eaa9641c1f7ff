/*
 * Carries bytes over one TCP connection. ConnectAsync must complete first, since reads and writes
 * go through the stream it opens, and a subclass may wrap that stream by overriding
 * OpenStreamAsync. Reads fill a private buffer and copy out, so a read left running by a cancelled
 * call can finish into memory it owns and hand its bytes to the next call. Close clears all of
 * this for a new connection.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using LANTARIX.Util;

namespace LANTARIX.Net
{
    public class TcpSocketAsync : ITcpSocketAsync
    {
        private TcpClient _client;
        private Stream _stream;
        private readonly byte[] _readBuffer = new byte[8192];

        /// <summary>
        /// A read that a cancelled call left running; the next call takes its result, so no data is
        /// lost.
        /// </summary>
        private Task<int> _pendingRead;

        public async Task ConnectAsync(string hostName, int hostPort, bool keepAlive)
        {
            Log(LogLevel.Debug, $"Connecting to {hostName}:{hostPort}");
            _client = new TcpClient();
            _client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, keepAlive);
            await _client.ConnectAsync(hostName, hostPort);
            _stream = await OpenStreamAsync(_client.GetStream(), hostName);
        }

        /// <summary>
        /// The stream that reads and writes go through once connected.
        /// </summary>
        protected virtual Task<Stream> OpenStreamAsync(NetworkStream networkStream, string hostName)
        {
            return Task.FromResult<Stream>(networkStream);
        }

        /// <summary>
        /// False before ConnectAsync and after Close; TcpClient.Connected reflects the last I/O, so
        /// a closed peer shows only after a read or write.
        /// </summary>
        public bool IsConnected => _client?.Connected ?? false;

        public async Task<int> ReadResponseAsync(byte[] buffer, CancellationToken cancellationToken)
        {
            // A new read starts only when none is left from a cancelled call; a 100-byte buffer
            // asks for at most 100 bytes, a larger one for at most 8192.
            _pendingRead ??= _stream.ReadAsync(_readBuffer, 0, Math.Min(buffer.Length, _readBuffer.Length));
            // Awaiting the cancelled wait throws TaskCanceledException; the read itself goes on.
            var count = await _pendingRead.WaitAsync(cancellationToken);
            // Cleared so the next call starts a fresh read instead of taking this count again.
            _pendingRead = null;
            Buffer.BlockCopy(_readBuffer, 0, buffer, 0, count);
            return count;
        }

        public async Task WriteRequestAsync(string request)
        {
            var bytes = DirectEncoding.DIRECT.GetBytes(request);
            await _stream.WriteAsync(bytes, 0, bytes.Length);
            await _stream.FlushAsync();
        }

        public void Close()
        {
            _stream?.Dispose();
            _client?.Close();
            _stream = null;
            _client = null;
            _pendingRead = null;
        }

        protected void Log(LogLevel level, string message, Exception exception = null)
        {
            if (LogLevel >= level)
                OnLog?.Invoke(this, new LogEventArgs { LogLevel = level, Message = message, Exception = exception });
        }

        public LogLevel LogLevel { get; set; }

        public event EventHandler<LogEventArgs> OnLog;
    }
}
