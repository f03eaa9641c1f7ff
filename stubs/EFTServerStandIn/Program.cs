// Stand-in for the EFT server (stubs/), a host program these machines lack. On 127.0.0.1 it greets
// each TCP client with a HelloRequest and answers each request with its paired type, the reply's
// text taken from the request's; over UDP on the same port it answers "HELLO" with
// Name,Version,ANY_IP,Port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using LANTARIX.EFTServer;
using LANTARIX.Util;

namespace EFTServerStandIn
{
    public class Program
    {
        private static readonly MessageParser Parser = new MessageParser();

        private static readonly Dictionary<MsgType, MsgType> PairedReplies = new Dictionary<MsgType, MsgType>
        {
            { MsgType.LinkManagementRequest, MsgType.LinkManagementResponse },
            { MsgType.ConnectRequest, MsgType.ConnectResponse },
            { MsgType.DataRequestResponse, MsgType.DataRequestResponse },
            { MsgType.StatsRequestResponse, MsgType.StatsRequestResponse }
        };

        /// <summary>
        /// Arguments: port [udpBindAddress]. UDP binds to 127.0.0.1 unless told otherwise, and a
        /// broadcast reaches only a socket bound to 0.0.0.0, so that is given only inside a
        /// network namespace of its own.
        /// </summary>
        public static async Task Main(string[] args)
        {
            var port = int.Parse(args[0]);
            var udpAddress = IPAddress.Parse(args.Length > 1 ? args[1] : "127.0.0.1");

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            _ = AnswerBroadcastsAsync(new UdpClient(new IPEndPoint(udpAddress, port)), port);
            Console.WriteLine($"EFT server stand-in listening on 127.0.0.1:{port}");
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = ServeAsync(client);
            }
        }

        private static async Task AnswerBroadcastsAsync(UdpClient udp, int port)
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            while (true)
            {
                var received = await udp.ReceiveAsync();
                if (DirectEncoding.DIRECT.GetString(received.Buffer).Trim() != "HELLO")
                    continue;
                var reply = DirectEncoding.DIRECT.GetBytes($"EFTServerStandIn,{version},ANY_IP,{port}");
                await udp.SendAsync(reply, reply.Length, received.RemoteEndPoint);
            }
        }

        private static async Task ServeAsync(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                try
                {
                    await WriteAsync(stream, new EFTServerMessage { MsgType = MsgType.HelloRequest, Data = DateTime.Now.ToString("HHmmss") });
                    var header = new byte[2];
                    while (true)
                    {
                        await stream.ReadExactlyAsync(header);
                        var body = new byte[header[0] + header[1] * 256 - header.Length];
                        await stream.ReadExactlyAsync(body);
                        var request = Parser.StringToEFTServerMessage(DirectEncoding.DIRECT.GetString(header) + DirectEncoding.DIRECT.GetString(body));
                        if (request != null && PairedReplies.TryGetValue(request.MsgType, out var replyType))
                            await WriteAsync(stream, new EFTServerMessage { MsgType = replyType, Data = request.Data });
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is EndOfStreamException || ex is FormatException)
                {
                    // The client went away or sent what is not a frame; drop the connection.
                }
            }
        }

        private static Task WriteAsync(Stream stream, EFTServerMessage message)
        {
            var bytes = DirectEncoding.DIRECT.GetBytes(Parser.EFTServerMessageToString(message));
            return stream.WriteAsync(bytes, 0, bytes.Length);
        }
    }
}
