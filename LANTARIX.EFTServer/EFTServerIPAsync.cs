#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LANTARIX.Net;
using LANTARIX.Util;

#endregion

namespace LANTARIX.EFTServer
{
	/// <summary>
	/// Client for one terminal-server connection. Replies arrive as a stream of frames; each starts
	/// with a two-character length, and frames can span or share socket reads.
	/// </summary>
	public class EFTServerIPAsync : IEFTServerIPAsync, IDisposable
	{
		public IMessageParser Parser { get; set; }

		private string _hostName = "127.0.0.1";
		private int _hostPort = 2005;
		private bool _useSSL;
		private bool _useKeepAlive = true;

		/// <summary>
		/// Holds characters received but not yet returned as a message. Leftover frames are parsed
		/// on the next call before the socket is read again.
		/// </summary>
		private StringBuilder _recvBuf = new StringBuilder();
		/// <summary>
		/// Set when the buffer holds a frame whose declared length has not fully arrived, so the
		/// next call reads more from the socket.
		/// </summary>
		private bool _recvBufWaiting;
		/// <summary>
		/// Tick count of the last socket read. A partial frame older than 5000 ms is discarded.
		/// </summary>
		private int _recvTickCount;

		private EFTServerMessage _currentRequest;

		/// <summary>
		/// One socket read fills at most 8192 bytes. Longer frames are built up over several calls.
		/// </summary>
		private byte[] _buffer;

		private ITcpSocketAsync _clientStream;

		public EFTServerIPAsync()
		{
			Initialise();
		}

		private void Initialise()
		{
			//figure out some reasonable default buffer sizes to use for these
			_buffer = new byte[8192]; //8KB

			//receive buffer
			_recvBuf = new StringBuilder();
			_recvBufWaiting = false;
			_recvTickCount = 0;

			Parser = new MessageParser();
		}

		/// <summary>
		/// The trace delegate runs only when a listener is attached and the level is enabled, so
		/// messages are not formatted otherwise. Each message is prefixed with the caller's member
		/// name and line.
		/// </summary>
		private void Log(LogLevel level, Action<TraceRecord> traceAction,
			[CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
		{
			if (OnLog != null && LogLevel >= level)
			{
				var tr = new TraceRecord { Level = level } ;
				traceAction(tr);
				OnLog?.Invoke(this, new LogEventArgs
				{
					LogLevel = level, Message = $"{member}() line {line}: {tr.Message}", Exception = tr.Exception
				});
			}
		}

		public async Task<bool> ConnectAsync(string hostName, int hostPort, bool useSSL, bool keepAlive)
		{
			try
			{
				//Cleanup existing connection
				if (_clientStream != null)
				{
					_clientStream.LogLevel -= LogLevel;
					// Unhook the old stream before replacing it so its log events are not
					// forwarded twice.
					_clientStream.OnLog -= _clientStream_OnLog;
					_clientStream.Close();
					_clientStream = null;
				}

				_hostName = hostName;
				_hostPort = hostPort;
				_useSSL = useSSL;
				_useKeepAlive = keepAlive;
				if (useSSL)
				{
					// Root certificates are every .der or .pem file in the current working
					// directory. Extensions are matched exactly as written here.
					var extensions = new[] { ".der", ".pem" };
					var files = Directory.EnumerateFiles(Directory.GetCurrentDirectory())
						.Where(f => extensions.Contains(new FileInfo(f).Extension));
					
					_clientStream = new TcpSocketSslAsync() { CustomRootCerts = files.ToList() };
				}
				else
				{
					_clientStream = new TcpSocketAsync();
				}

				_clientStream.LogLevel = LogLevel;
				_clientStream.OnLog += _clientStream_OnLog;
				await _clientStream.ConnectAsync(hostName, hostPort, keepAlive);

				Log(LogLevel.Debug, tr => tr.Set($"Connected state: {_clientStream.IsConnected}"));
				return _clientStream.IsConnected;
			}
			catch (ObjectDisposedException edis)
			{
				Log(LogLevel.Error,
					tr => tr.Set($"Attempt to access disposed object - {hostName}:{hostPort} with SSL {useSSL}", edis));

				throw new ConnectionException(edis.Message, edis.InnerException);
			}
			catch (AuthenticationException aex)
			{
				Log(LogLevel.Error,
					tr => tr.Set($"Authentication failed - closing connection to {hostName}:{hostPort} with SSL {useSSL}",
						aex));
				throw new ConnectionException(aex.Message, aex.InnerException);
			}
			catch (Exception ex)
			{
				Log(LogLevel.Error,
					tr => tr.Set($"Error connecting to {hostName}:{hostPort} with SSL {useSSL}", ex));
				throw new ConnectionException(ex.Message, ex.InnerException);
			}
		}

		/// <summary>
		/// Forwards socket log events through this object's level filter and prefix.
		/// </summary>
		private void _clientStream_OnLog(object sender, LogEventArgs e)
		{
			Log(e.LogLevel, tr => tr.Set(e.Message, e.Exception));
		}

		public bool Disconnect()
		{
			Log(LogLevel.Info, tr => tr.Set("Disconnecting..."));

			try
			{
				if (_clientStream != null)
				{
					_clientStream.Close();
					_clientStream.OnLog -= _clientStream_OnLog;
				}
			}
			catch (Exception ex)
			{
				Log(LogLevel.Error, tr => tr.Set("Error disconnecting", ex));

				return false;
			}

			IsConnected = false;
			return true;
		}

		public string HostName => _hostName;
		public int HostPort => _hostPort;

		public bool UseSSL => _useSSL;

		public bool UseKeepAlive => _useKeepAlive;

		public async Task<EFTServerMessage> ReadResponseAsync()
		{
			return await ReadResponseAsync(CancellationToken.None);
		}

		/// <summary>
		///     This function reads from the socket and returns the response object if one is available.	If the response
		///     is not the message type specified, it
		///		will be discarded and the read operation will continue until the specified response is obtained or the cancellation
		///		token times out.
		///		IMPORTANT - If the
		///		<see
		///			cref="CancellationToken" />
		///		is specified, this function will
		///		block until the token time-out or the specified message is received.
		/// </summary>
		/// <param name="cancellationToken"></param>
		/// <returns></returns>
		public async Task<T> ReadResponseAsync<T>(CancellationToken cancellationToken) where T : EFTServerMessage
		{
			// Messages of other types, and calls that return no complete message, are discarded.
			// Returns null once the token is cancelled.
			while (!cancellationToken.IsCancellationRequested)
			{
				var read = await ReadResponseAsync(cancellationToken);
				if (read is T)
					return read as T;
			}

			return default(T);
		}

		/// <summary>
		///     Reads a response from the EFT server.
		/// </summary>
		/// <returns>EFTServerMessage</returns>
		public async Task<EFTServerMessage> ReadResponseAsync(CancellationToken cancellationToken)
		{
			//check if buffer has expired
			var curTicks = Environment.TickCount;

			//I dont think this checks for overflow, but 5 seconds shouldnt overflow within one sessions
			if (_recvBufWaiting && (curTicks - _recvTickCount) > 5000)
			{
				// With default unchecked arithmetic the subtraction above still gives elapsed
				// milliseconds after TickCount wraps.
				if (_recvBuf.Length > 0 && _recvBufWaiting)
				{
					//Buffer has been waiting too long - clear it
					Log(LogLevel.Info, tr => tr.Set("Data is being cleared from the buffer due to a timeout. Content " + _recvBuf));
					_recvBufWaiting = false;
					_recvBuf.Clear();
				}
			}

			Log(LogLevel.Info, tr => tr.Set($"ReadResponseAsync() _recvBuf.Length={_recvBuf.Length} _recvBufWaiting={_recvBufWaiting}"));

			// get another read from the socket if the buffer is empty or we're waiting for more data
			// (or oldest read data in buffer is overflowed message length)
			if (_recvBuf.Length == 0 || _recvBufWaiting)
			{
				//there's no buffered content, read in more
				var resultBytes = 0;

				try
				{
					// Skipped while complete frames are already buffered, so several frames from
					// one read are returned one per call.
					resultBytes = await _clientStream.ReadResponseAsync(_buffer, cancellationToken);
					_recvTickCount = Environment.TickCount;
				}
				catch (TaskCanceledException tcex)
				{
					// Cancellation leaves the connection open.
					Log(LogLevel.Info, tr => tr.Set("Socket read cancelled", tcex));

					throw tcex;
				}
				catch (Exception ex)
				{
					Log(LogLevel.Error, tr => tr.Set("An error occurred sending the request", ex));

					// Any other read failure closes the connection before the wrapped exception is
					// thrown.
					Disconnect();
					throw new ConnectionException(ex.Message, ex.InnerException);
				}

				//Zero byte means closed socket
				if (resultBytes <= 0)
				{
					// A read of zero bytes means the server closed the socket.
					Log(LogLevel.Error, tr => tr.Set("Recv 0 bytes. Socket closed"));

					Disconnect();
					throw new ConnectionException("Socket closed.");
				}

				var msgString = DirectEncoding.DIRECT.GetString(_buffer, 0, resultBytes);

				Log(LogLevel.Debug, tr => tr.Set("Rx " + msgString));

				_recvBuf.Append(msgString);
			}

			try
			{
				var index = 0;
				while (index < _recvBuf.Length)
				{
					//ensure there's room for the header
					if (_recvBuf.Length < index + 2)
					{
						//not enough data to parse header (length)
						Log(LogLevel.Info,
							tr => tr.Set(
								$"Unable to validate message header. Waiting for more data. Length:{_recvBuf.Length} Required:{(index + 2)}"));

						//wait for existing buffer to modify
						_recvBuf = _recvBuf.Remove(0, index);

						// Not enough data read - more is available
						_recvBufWaiting = true;

						//break out and wait for more data
						break;
					}

					// header found
					// The length is little-endian over the first two characters, e.g. 0x2C, 0x01
					// gives 44 + 1 * 256 = 300.
					var length = (byte)_recvBuf[index] + (byte)_recvBuf[index + 1] * 256;

					// check message length is reasonable (at least its own two header characters), but don't throw
					if (length < 2 || length > 999999)
					{
						Log(LogLevel.Error, tr => tr.Set($"Invalid length. Content:{length}"));

						// Read data is now invalid		
						_recvBuf.Clear();

						// The buffer has been cleared, so there is nothing left to parse.
						break;
					}
					// check we have the whole message in buffer
					if (_recvBuf.Length < (index + length))
					{
						// buffer does not contain whole message
						Log(LogLevel.Info,
							tr => tr.Set(
								$"Buffer is less than the indicated length. Waiting for more data. Length:{_recvBuf.Length} Required:{length}"));

						// wait for existing buffer to modify		
						_recvBuf = _recvBuf.Remove(0, index);

						// Not enough data read - more is available
						_recvBufWaiting = true;

						// done for now
						break;
					}
					// Have complete message, gets here

					// no need to wait, complete message is in buffer
					_recvBufWaiting = false;

					// substring the current message from complete message in buffer
					var msg = _recvBuf.Substring(index, length);

					// end of this message
					index += length;

					// remove this message from buffer, so the next frame starts at index 0
					_recvBuf.Remove(0, index);
					index = 0;

					EFTServerMessage eftResponse = null;
					try
					{
						// The message includes its two header characters. A length of 300 means
						// the header plus 298 characters of content.
						eftResponse = Parser.StringToEFTServerMessage(msg);
						
						// When the parser returns null, the frame is dropped and the loop moves to
						// the next buffered frame.
						if (eftResponse != null)
						{
							//Handle current request via async here:
							if (eftResponse is EFTServerHelloResponse)
							{
								// Always accept the server's hello request.
								await WriteRequestAsync(eftResponse);
							}

							// A hello from the server has already been answered by sending it back
							// before it is returned.
							return eftResponse;
						}
					}
					catch (Exception ex)
					{
						// An unparseable frame is logged and dropped. It does not end the read.
						Log(LogLevel.Error, tr => tr.Set("Error parsing response string", ex));
					}
				} //end loop

				// post loop clean up in case we didn't find a response
				if (index == _recvBuf.Length)
				{
					//all content looped - not waiting for more
					_recvBufWaiting = false;
					// Every buffered character was consumed, so the buffer starts empty for the
					// next read.
					_recvBuf.Clear();
				}
			}
			catch (Exception ex)
			{
				Log(LogLevel.Error, tr => tr.Set("Exception (ReceiveEFTResponse): " + ex.Message, ex));
				throw ex;
			}

			//no complete message garaunteed in the buffer
			return null;
		}

		/// <summary>
		/// Records the request, serialises it, and sends it.
		/// </summary>
		public async Task<bool> WriteRequestAsync(EFTServerMessage request, [CallerMemberName] string member = "")
		{
			//Terminal sent an EFT request: parse C# options into fixed message and send to EFT server

			_currentRequest = request; //track current request

			var msgString = "";
			try
			{
				msgString = Parser.EFTServerMessageToString(request);
			}
			catch (Exception ex)
			{
				Log(LogLevel.Error,
					tr => tr.Set("An error occurred parsing the request", ex));

				// A serialisation failure is rethrown unchanged and leaves the connection open.
				throw;
			}

			Log(LogLevel.Info, tr => tr.Set("Tx " + msgString));

			try
			{
				await _clientStream.WriteRequestAsync(msgString);
			}
			catch (Exception ex)
			{
				Log(LogLevel.Error, tr => tr.Set("An error occurred sending the request", ex));

				// A send failure closes the connection before the wrapped exception is thrown.
				Disconnect();
				throw new ConnectionException(ex.Message, ex.InnerException);
			}

			return true;
		}


		#region IDisposable Support

		private bool disposedValue;

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					Disconnect();
				}
				disposedValue = true;
			}
		}

		// This code added to correctly implement the disposable pattern.
		public void Dispose()
		{
			// Do not change this code. Put cleanup code in the above Dispose(bool disposing) method.
			Dispose(true);
		}

		#endregion

		public event EventHandler<LogEventArgs> OnLog;

		public bool IsConnected
		{
			// Reports the current socket state. Assigned values are ignored.
			get => _clientStream?.IsConnected ?? false;
			set { }
		}

		public LogLevel LogLevel { get; set; }
	}
}
