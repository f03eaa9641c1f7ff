/*
 * Finds servers on the local network by sending one UDP broadcast and collecting replies until the
 * timeout. Each reply is read as comma-separated text and becomes an EFTServerBroadcastResult when
 * it has at least four fields. The timeout stops the loop by cancelling the wait, and the
 * exception this raises is swallowed, so the servers found so far are returned.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.Sockets;
using LANTARIX.Util;

namespace LANTARIX.EFTServer
{
	public class EFTServerBroadcastResult
	{
		public string Name { get; set; }
		public string IPAddress { get; set; }
		public int Port { get; set; }
		public Version Version { get; set; }
	}

	public class EFTServerUDPAsync
	{
		public static List<EFTServerBroadcastResult> Broadcast(
			TimeSpan timeout,
			int port = 2005,
			string message = "HELLO"
			)
		{
			List<EFTServerBroadcastResult> servers =
				new List<EFTServerBroadcastResult>();

			CancellationTokenSource tokenSource =
				new CancellationTokenSource(timeout);
			CancellationToken ctoken = tokenSource.Token;
			using UdpClient udpClient = new UdpClient
			{
				EnableBroadcast = true,
				DontFragment = true
			};

			try
			{
				IPEndPoint remoteEndpoint = 
					new IPEndPoint(IPAddress.Broadcast, port);
				byte[] buffer = DirectEncoding.DIRECT.GetBytes(message);
				udpClient.Send(buffer, message.Length, remoteEndpoint);

				while (!ctoken.IsCancellationRequested)
				{
					Task<UdpReceiveResult> receiveAsync = Task.Run(
						async () => await udpClient.ReceiveAsync(), ctoken);

					// When the timeout elapses, Wait throws an OperationCanceledException, and the
					// empty catch turns it into a normal return of the list.
					receiveAsync.Wait(ctoken);

					if (ctoken.IsCancellationRequested)
					{
						throw new TaskCanceledException(receiveAsync);
					}

					string[] rcvd =
						DirectEncoding.DIRECT.GetString(receiveAsync.Result.Buffer)
						.TrimEnd().Split(',');
					
					// Result:=Name+Version+IPAddress+Port
					if (rcvd.Length >= 4)
					{
						EFTServerBroadcastResult result = 
							new EFTServerBroadcastResult();
						result.Name = rcvd[0];
						try
						{
							result.Version = new Version(rcvd[1]);
						}
						catch
						{
							result.Version = new Version(0,0,0,0);
						}

						result.IPAddress = rcvd[2];
						if (result.IPAddress.ToUpper() == "ANY_IP")
						{
							// An address field of ANY_IP, in any case, is replaced by the sender's
							// address as IPv4.
							result.IPAddress =
								receiveAsync.Result.RemoteEndPoint.Address.
								MapToIPv4().ToString();
						}

						int parsedPort;
						// If the port field does not parse, Port stays 0.
						if (int.TryParse(rcvd[3], out parsedPort))
						{
							result.Port = parsedPort;
						}

						servers.Add(result);
					}
				}
			}
			catch (Exception) { 
			}
			return servers;
		}
	}
}
