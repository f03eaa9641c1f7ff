// Replacement for the outside LANTARIX.EFTClient.IPInterface library (stubs/): the client that
// talks to the EFT-Client program over TCP, in the wire format of EFTMessageCodec.
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LANTARIX.EFTClient.IPInterface
{
    public interface IEFTClientIPAsync : IDisposable
    {
        Task<bool> ConnectAsync(string address, int port, bool cloudMode);

        Task<bool> ConnectAsync(string address, int port, bool cloudMode, bool useKeepAlive);

        void Disconnect();

        bool IsConnected { get; }

        Task<bool> WriteRequestAsync(EFTRequest request, [CallerMemberName] string member = "");

        Task<EFTResponse> ReadResponseAsync(CancellationToken cancellationToken);

        Task<T> WriteRequestAndWaitAsync<T>(EFTRequest request, CancellationToken cancellationToken) where T : EFTResponse;
    }

    /// <summary>
    /// A socket failure.
    /// </summary>
    public class ConnectionException : Exception
    {
        public ConnectionException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    public class EFTClientIPAsync : IEFTClientIPAsync
    {
        private TcpClient _client;
        private StreamReader _reader;
        private StreamWriter _writer;

        /// <summary>
        /// A read that a cancelled call left running; the next call takes its line.
        /// </summary>
        private Task<string> _pendingRead;

        public Task<bool> ConnectAsync(string address, int port, bool cloudMode)
        {
            return ConnectAsync(address, port, cloudMode, true);
        }

        /// <summary>
        /// Connects over plain TCP whatever cloudMode says. Returns false when nothing accepts the
        /// connection.
        /// </summary>
        public async Task<bool> ConnectAsync(string address, int port, bool cloudMode, bool useKeepAlive)
        {
            Disconnect();
            var client = new TcpClient();
            try
            {
                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, useKeepAlive);
                await client.ConnectAsync(address, port);
            }
            catch (SocketException)
            {
                client.Dispose();
                return false;
            }

            _client = client;
            var stream = client.GetStream();
            _reader = new StreamReader(stream, Encoding.UTF8);
            _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
            return true;
        }

        public void Disconnect()
        {
            _client?.Dispose();
            _client = null;
            _pendingRead = null;
        }

        public bool IsConnected => _client?.Connected ?? false;

        /// <summary>
        /// Returns false when not connected; throws ConnectionException when the write fails.
        /// </summary>
        public async Task<bool> WriteRequestAsync(EFTRequest request, [CallerMemberName] string member = "")
        {
            if (!IsConnected)
                return false;
            try
            {
                await _writer.WriteLineAsync(EFTMessageCodec.Encode(request));
            }
            catch (IOException ex)
            {
                throw new ConnectionException(ex.Message, ex);
            }

            return true;
        }

        /// <summary>
        /// Throws TaskCanceledException when the token fires and ConnectionException when the
        /// connection is lost.
        /// </summary>
        public async Task<EFTResponse> ReadResponseAsync(CancellationToken cancellationToken)
        {
            if (_client == null)
                throw new ConnectionException("Not connected");

            _pendingRead ??= _reader.ReadLineAsync();
            string line;
            try
            {
                line = await _pendingRead.WaitAsync(cancellationToken);
            }
            catch (IOException ex)
            {
                Disconnect();
                throw new ConnectionException(ex.Message, ex);
            }

            _pendingRead = null;
            if (line == null)
            {
                Disconnect();
                throw new ConnectionException("Connection closed by the EFT-Client");
            }

            return (EFTResponse)EFTMessageCodec.Decode(line);
        }

        /// <summary>
        /// Writes the request and returns the first response of type T; null once the token fires.
        /// </summary>
        public async Task<T> WriteRequestAndWaitAsync<T>(EFTRequest request, CancellationToken cancellationToken) where T : EFTResponse
        {
            await WriteRequestAsync(request);
            try
            {
                while (true)
                {
                    if (await ReadResponseAsync(cancellationToken) is T response)
                        return response;
                }
            }
            catch (TaskCanceledException)
            {
                return null;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                Disconnect();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
