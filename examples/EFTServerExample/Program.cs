// Connects to an EFT server (the stand-in in stubs/ at 127.0.0.1, port from the command line),
// writes a data request, reads the reply and disconnects. The server's hello is answered by
// EFTServerIPAsync itself.
using System;
using System.Threading;
using LANTARIX.EFTServer;

var port = args.Length > 0 ? int.Parse(args[0]) : 2005;
using var client = new EFTServerIPAsync();
await client.ConnectAsync("127.0.0.1", port, false, true);
await client.WriteRequestAsync(new EFTServerMessage { MsgType = MsgType.DataRequestResponse, Data = "PING" });

using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
EFTServerMessage reply;
do
{
    reply = await client.ReadResponseAsync(timeout.Token);
    if (reply is EFTServerHelloResponse)
        Console.WriteLine($"Hello from the server answered: {reply.Data}");
} while (reply is null or EFTServerHelloResponse);

Console.WriteLine($"Reply {reply.MsgType}: {reply.Data}");
client.Disconnect();
