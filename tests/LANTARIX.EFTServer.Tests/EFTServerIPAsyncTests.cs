/*
 * Exercises EFTServerIPAsync against two kinds of peer: the EFTServerStandIn program started
 * through StandIn, and a bare accepted socket from ConnectToPeerAsync onto which a test writes
 * exact bytes built by Frame. The byte-level tests pin down the frame reader: a frame split inside
 * its header, two frames in one write, unreadable and too-short frames, a peer that closes, a
 * disposed client and a cancelled wait. Every read is bounded by the five-second token from
 * Timeout, so a reader that never returns fails the test instead of hanging it. The last two tests
 * cover a TLS connection that trusts a root certificate file, and UDP broadcast discovery.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using LANTARIX.Util;
using Tests.Shared;
using Xunit;

namespace LANTARIX.EFTServer.Tests
{
    public class EFTServerIPAsyncTests
    {
        /// <summary>
        /// A connected client and the server side of its socket, for sending chosen bytes.
        /// </summary>
        private static async Task<(EFTServerIPAsync client, NetworkStream peer)> ConnectToPeerAsync()
        {
            // Port 0 lets the operating system pick a free port, which is read back from
            // LocalEndpoint when connecting.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Accepting starts before the client connects, so the incoming connection is taken as
            // soon as it arrives.
            var accept = listener.AcceptTcpClientAsync();
            var client = new EFTServerIPAsync();
            // The third argument false asks for a plain connection; the TLS test passes true
            // there.
            await client.ConnectAsync("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, false, true);
            var peer = (await accept).GetStream();
            // Stopping the listener closes only the listening socket; the peer stream already
            // accepted stays usable.
            listener.Stop();
            return (client, peer);
        }

        /// <summary>
        /// Prefixes a message with a two-byte length, low byte first, that counts those two bytes
        /// too: Frame("2DATA") has length 7, so header bytes 7 and 0, then the five message
        /// characters.
        /// </summary>
        private static byte[] Frame(string message)
        {
            var length = message.Length + 2;
            return DirectEncoding.DIRECT.GetBytes($"{(char)(length % 256)}{(char)(length / 256)}{message}");
        }

        /// <summary>
        /// Nothing cancels this token by hand; it fires after five seconds, so a read that never
        /// returns fails the test.
        /// </summary>
        private static CancellationToken Timeout() => new CancellationTokenSource(TimeSpan.FromSeconds(5)).Token;

        [Fact]
        public async Task Exchange_WithStandIn_ReturnsTypedReply()
        {
            var port = await StandIn.StartAsync(EFTServerStandIn.Program.Main);
            using var client = new EFTServerIPAsync();

            Assert.True(await client.ConnectAsync("127.0.0.1", port, false, true));
            await client.WriteRequestAsync(new EFTServerMessage { MsgType = MsgType.ConnectRequest, Data = "LINE1" });

            var hello = await client.ReadResponseAsync<EFTServerHelloResponse>(Timeout());
            var reply = await client.ReadResponseAsync<EFTServerMessage>(Timeout());

            Assert.NotNull(hello);
            Assert.Equal(MsgType.ConnectResponse, reply.MsgType);
            Assert.Equal("LINE1", reply.Data);
            // The test requires Disconnect to return true for this open connection and the client
            // to report itself closed afterwards.
            Assert.True(client.Disconnect());
            Assert.False(client.IsConnected);
        }

        [Fact]
        public async Task Hello_IsAnsweredByTheClient()
        {
            var (client, peer) = await ConnectToPeerAsync();
            // Frame("6123456") is nine bytes: header 9 and 0, then seven characters.
            await peer.WriteAsync(Frame("6123456"));

            Assert.IsType<EFTServerHelloResponse>(await client.ReadResponseAsync(Timeout()));
            // The client must answer on its own with exactly one nine-byte frame, the same digits
            // led by '7' instead of '6'.
            var answer = new byte[9];
            await peer.ReadExactlyAsync(answer);
            Assert.Equal(Frame("7123456"), answer);
        }

        [Fact]
        public async Task Read_JoinsFrameSplitInsideItsHeader()
        {
            var (client, peer) = await ConnectToPeerAsync();
            var frame = Frame("2DATA");

            // Only the first header byte goes out at first; the 200 ms delay lets the read start
            // with half a length before the rest arrives.
            await peer.WriteAsync(frame.Take(1).ToArray());
            var read = client.ReadResponseAsync<EFTServerMessage>(Timeout());
            await Task.Delay(200);
            await peer.WriteAsync(frame.Skip(1).ToArray());

            Assert.Equal("DATA", (await read).Data);
        }

        [Fact]
        public async Task Read_ReturnsTwoFramesOfOneReadInTurn()
        {
            var (client, peer) = await ConnectToPeerAsync();
            // Both frames arrive in a single write, so the second must come from what the first
            // read left buffered; leading characters '2' and 'H' are expected to give
            // DataRequestResponse and StatsRequestResponse.
            await peer.WriteAsync(Frame("2FIRST").Concat(Frame("HSECOND")).ToArray());

            var first = await client.ReadResponseAsync(Timeout());
            var second = await client.ReadResponseAsync(Timeout());

            Assert.Equal((MsgType.DataRequestResponse, "FIRST"), (first.MsgType, first.Data));
            Assert.Equal((MsgType.StatsRequestResponse, "SECOND"), (second.MsgType, second.Data));
        }

        [Fact]
        public async Task Read_SkipsUnreadableFrameToTheNextOne()
        {
            var (client, peer) = await ConnectToPeerAsync();
            // Frame("Z") is a well-formed three-byte frame whose content the client cannot read;
            // the good frame behind it must still be found.
            await peer.WriteAsync(Frame("Z").Concat(Frame("2A LONGER GOOD FRAME")).ToArray());

            var message = await client.ReadResponseAsync<EFTServerMessage>(Timeout());

            Assert.Equal("A LONGER GOOD FRAME", message.Data);
        }

        [Fact]
        public async Task Read_DropsAFrameTooShortForItsHeader()
        {
            var (client, peer) = await ConnectToPeerAsync();
            // Two zero bytes declare a length of 0, shorter than the two header bytes it must
            // count.
            await peer.WriteAsync(new byte[] { 0, 0 });

            // Task.Run with a five-second WaitAsync turns a hanging reader into a failure; the bad
            // frame must give null, and the frame sent next must still parse.
            Assert.Null(await Task.Run(() => client.ReadResponseAsync(Timeout())).WaitAsync(TimeSpan.FromSeconds(5)));
            await peer.WriteAsync(Frame("2AFTER"));
            Assert.Equal("AFTER", (await client.ReadResponseAsync(Timeout())).Data);
        }

        [Fact]
        public async Task Dispose_ClosesTheConnection()
        {
            var (client, peer) = await ConnectToPeerAsync();

            client.Dispose();

            Assert.False(client.IsConnected);
            // A read of 0 bytes on the peer means the client side has closed the socket.
            Assert.Equal(0, await peer.ReadAsync(new byte[1], Timeout()));
        }

        [Fact]
        public async Task Read_WhenPeerCloses_ThrowsConnectionException()
        {
            var (client, peer) = await ConnectToPeerAsync();
            // Closing the peer ends the stream the client reads from, so the next read must fail
            // and mark the client disconnected.
            peer.Close();

            await Assert.ThrowsAsync<ConnectionException>(() => client.ReadResponseAsync(Timeout()));
            Assert.False(client.IsConnected);
        }

        [Fact]
        public async Task Read_CancelledWait_LeavesConnectionOpen()
        {
            var (client, peer) = await ConnectToPeerAsync();

            // The token fires after 100 ms with nothing sent; the frame written afterwards must
            // still arrive over the same connection.
            await Assert.ThrowsAsync<TaskCanceledException>(() => client.ReadResponseAsync(new CancellationTokenSource(100).Token));
            await peer.WriteAsync(Frame("2AFTER"));

            Assert.Equal("AFTER", (await client.ReadResponseAsync(Timeout())).Data);
        }

        [Fact]
        public async Task Connect_OverTls_TrustsRootFromCurrentDirectory()
        {
            using var rootKey = RSA.Create(2048);
            var rootRequest = new CertificateRequest("CN=Test Root", rootKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // Marks the root as a certificate authority with no path-length limit, as a critical
            // extension, so it may sign the server certificate.
            rootRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            using var root = rootRequest.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            using var serverKey = RSA.Create(2048);
            var serverRequest = new CertificateRequest("CN=127.0.0.1", serverKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            serverRequest.CertificateExtensions.Add(names.Build());
            using var issued = serverRequest.Create(root, DateTimeOffset.Now.AddHours(-1), DateTimeOffset.Now.AddHours(1), new byte[] { 1 });
            // Pairs the issued certificate with its private key and loads the pair back from PFX
            // bytes for the server side of the handshake.
            using var server = X509CertificateLoader.LoadPkcs12(issued.CopyWithPrivateKey(serverKey).Export(X509ContentType.Pfx), null);
            // The root goes as PEM into the current directory, where the test expects the client
            // to find trust roots; the finally block removes it even when an assertion fails.
            var rootFile = Path.Combine(Directory.GetCurrentDirectory(), "test-root.pem");
            await File.WriteAllTextAsync(rootFile, root.ExportCertificatePem());

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The server side completes the TLS handshake, sends one frame and then waits a second
            // so the connection stays open while the client reads.
            var serve = Task.Run(async () =>
            {
                using var tls = new SslStream((await listener.AcceptTcpClientAsync()).GetStream());
                await tls.AuthenticateAsServerAsync(server);
                await tls.WriteAsync(Frame("2SECURE"));
                await Task.Delay(1000);
            });
            using var client = new EFTServerIPAsync();
            try
            {
                // The third argument true selects TLS here, unlike ConnectToPeerAsync.
                Assert.True(await client.ConnectAsync("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, true, true));
                Assert.Equal("SECURE", (await client.ReadResponseAsync(Timeout())).Data);
            }
            finally
            {
                File.Delete(rootFile);
            }
        }

        /// <summary>
        /// Sends to 255.255.255.255: run only inside a network namespace of its own (see README).
        /// </summary>
        [Fact]
        [Trait("Category", "Broadcast")]
        public async Task Broadcast_FindsStandIn()
        {
            var port = await StandIn.StartAsync(EFTServerStandIn.Program.Main, "0.0.0.0");

            var servers = EFTServerUDPAsync.Broadcast(TimeSpan.FromSeconds(2), port);

            var server = Assert.Single(servers);
            Assert.Equal(("EFTServerStandIn", "127.0.0.1", port), (server.Name, server.IPAddress, server.Port));
            // A second broadcast leaves no socket open behind it.
            int OpenSockets() => new DirectoryInfo("/proc/self/fd").GetFileSystemInfos().Count(f => f.LinkTarget?.StartsWith("socket:") == true);
            // OpenSockets counts this process's file descriptors that link to sockets under
            // /proc/self/fd, which exists only on Linux; an equal count after the one-second
            // broadcast shows its socket was closed.
            var socketsBefore = OpenSockets();
            EFTServerUDPAsync.Broadcast(TimeSpan.FromSeconds(1), port);
            Assert.Equal(socketsBefore, OpenSockets());
        }
    }
}
