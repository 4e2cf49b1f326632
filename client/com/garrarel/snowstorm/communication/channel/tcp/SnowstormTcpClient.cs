using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Timers;
using System.Collections.Generic;
using com.garrarel.snowstorm.communication.channel.tcp.exception;
using com.garrarel.snowstorm.communication.channel.tcp.readers;
using com.garrarel.snowstorm.communication.driver;
using com.garrarel.snowstorm.communication.messaging.driver;
using allalor.common.log;

namespace com.garrarel.snowstorm.communication.channel.tcp
{
	/// <summary>
	/// Owns a socket polled by a System.Timers.Timer. Each tick sends the queued bytes, then reads
	/// everything available. Inbound bytes go to the handshake reader until a 200 reply arrives,
	/// and to the message reader after that. Once handshaken, each tick also keeps the heartbeat.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Cleanup idiom.")]
	public class SnowstormTcpClient
	{
		private const int CONNECTION_VALIDATION_POLL_TIME = 100;
		private const int INBOUND_SOCKET_READ_CHUNK_SIZE = 512;

		private byte[] inboundBuffer = new byte[INBOUND_SOCKET_READ_CHUNK_SIZE];

		private Timer backgroundThread;
		private TcpChannel channel;
		private TCPHandshakeReader handshakeReader;
		/// <summary>
		/// volatile because it is written by Connect/Disconnect and read by the connect work
		/// running on another thread.
		/// </summary>
		private volatile bool isConnecting;
		private bool isHandshaken;
		/// <summary>
		/// Environment.TickCount64 of the last bytes read and of the last heartbeat queued.
		/// </summary>
		private long lastReceived;
		private long lastHeartbeat;
		private TCPMessageReader messageReader;
		private Queue<byte[]> outboundQueue;
		private TcpClient tcpClient;
		private NetworkStream tcpStream;

		public SnowstormTcpClient(TcpChannel channel)
		{
			this.channel = channel;
			handshakeReader = new TCPHandshakeReader();
			messageReader = new TCPMessageReader();
			outboundQueue = new Queue<byte[]>();
		}

		public event Action<EConnectionLossCause> OnConnectionLost;
		public event Action<byte[]> OnMessageReceived;
		public event Action<Exception> OnTCPHandshakeComplete;

		~SnowstormTcpClient()
		{
			this.Dispose();
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);

			// Errors while disconnecting are swallowed so the readers are still released.
			try
			{
				this.DisconnectInternal();
			}
			catch(Exception)
			{
			}

			tcpClient = null;
			outboundQueue = null;

			if(handshakeReader != null)
			{
				handshakeReader.Dispose();
				handshakeReader = null;
			}

			if(messageReader != null)
			{
				messageReader.Dispose();
				messageReader = null;
			}
		}

		public void Connect(IPEndPoint endPoint, Action<Exception> completionCallback)
		{
			isConnecting = true;

			Action connectImpl = delegate
			{
				try
				{
					// Readers and the outbound queue are reset on every attempt, so leftovers from
					// a previous connection are not carried into the new one.
					handshakeReader.Reset();
					messageReader.Reset();

					lock(outboundQueue)
					{
						outboundQueue.Clear();
					}

					this.ConnectInternal(endPoint);
					completionCallback(null);
				}
				catch(Exception exception)
				{
					completionCallback(exception);
				}
			};

			// An update-loop driver runs the connect on its own loop. Otherwise the blocking
			// Connect runs on the thread pool so the caller is not blocked.
			if(this.channel.Driver is UpdateLoopCommunicationDriver)
			{
				this.channel.Driver.QueueToUpdateLoop(connectImpl);
			}
			else
			{
				// Connect on a thread pool thread
				System.Threading.ThreadPool.QueueUserWorkItem(s => connectImpl());
			}
		}

		private void ConnectInternal(IPEndPoint remoteEP)
		{
			if(isConnecting)
			{
				// A client left by a failed attempt is closed before the new one replaces it.
				tcpClient?.Close();
				tcpClient = new TcpClient(remoteEP.AddressFamily);
				// Both socket timeouts use the configured WriteTimeout, in milliseconds.
				tcpClient.ReceiveTimeout = tcpClient.SendTimeout = this.channel.Configuration.WriteTimeout;
				tcpClient.Connect(remoteEP);
				tcpStream = tcpClient.GetStream();

				// The timer starts only after tcpStream exists, since every tick uses it.
				this.StartBackgroundWorker();
			}
		}

		private void StartBackgroundWorker()
		{
			if(backgroundThread != null)
			{
				throw new InvalidOperationException("Background thread already running.");
			}

			backgroundThread = new Timer(this.channel.Configuration.ConnectionPollRate);
			backgroundThread.Elapsed += this.BackgroundWorkerRunner;
			backgroundThread.Start();
		}

		private void BackgroundWorkerRunner(object sender, EventArgs args)
		{
			// Elapsed fires on pool threads and ticks may overlap. The lock serializes them, and a
			// tick that arrives after the timer was stopped returns early.
			lock(this)
			{
				try
				{
					Timer sendingThead = (Timer)sender;
					if(!sendingThead.Enabled)
					{
						return;
					}

					if(tcpClient.Client.IsConnected(CONNECTION_VALIDATION_POLL_TIME))
					{
						try
						{
							// Sends go before reads, so the handshake request queued after connect
							// goes out on the first tick.
							this.SendPendingMessages();
							this.ReadAvailableData();
							this.KeepAlive();
						}
						catch(TCPHandshakeException exception)
						{
							// Disconnection not expected, abort background thread!
							this.StopBackgroundWorker();

							// A rejected or malformed handshake stops polling and is reported
							// through the same event as success.
							if(this.OnTCPHandshakeComplete != null)
							{
								this.OnTCPHandshakeComplete(exception);
							}
						}
						catch(SocketException exception)
						{
							// Socket errors are only logged, and polling resumes on the next tick.
							Log.Error("Failed to read/write from socket. Exception ='{0}', message = '{1}'.", exception, exception.Message);
						}
						catch(Exception exception)
						{
							if(exception is EndOfStreamException || exception is IOException)
							{
								// If the socket gets closed, this exception means the communication is broken
								this.RaiseConnectionLost(EConnectionLossCause.IOError);
							}
							else
							{
								// We don't want to discard any other kind of exception silently
								throw;
							}
						}
					}
					else
					{
						this.RaiseConnectionLost(EConnectionLossCause.IOError);
					}
				}
				catch(Exception e)
				{
					Log.Error("Caught exception in ThreadPool Thread while processing TCP messages for channel '{0}'. See error on next line.\r\n'{1}'", this.channel, e);
					throw;
				}
			}
		}

		protected void RaiseConnectionLost(EConnectionLossCause cause)
		{
			this.StopBackgroundWorker();
			// Cleared so the next connection starts by reading a handshake reply again.
			isHandshaken = false;
			// A lost connection's socket is closed; the next Connect opens a new one.
			tcpClient.Close();

			if(OnConnectionLost != null)
			{
				OnConnectionLost(cause);
			}
		}

		/// <summary>
		/// Nothing read for HeartbeatTimeout ms loses the connection; otherwise a heartbeat is queued
		/// every HeartbeatDelay ms. 0 turns either off.
		/// </summary>
		private void KeepAlive()
		{
			if(!isHandshaken)
			{
				return;
			}

			long now = Environment.TickCount64;
			if(this.channel.Configuration.HeartbeatTimeout > 0 && now - lastReceived >= this.channel.Configuration.HeartbeatTimeout)
			{
				this.RaiseConnectionLost(EConnectionLossCause.HeartbeatTimeout);
			}
			else if(this.channel.Configuration.HeartbeatDelay > 0 && now - lastHeartbeat >= this.channel.Configuration.HeartbeatDelay)
			{
				lastHeartbeat = now;
				this.channel.Driver.Send(new DriverMessage(DriverMessageTypes.Heartbeat), this.channel);
			}
		}

		private void StopBackgroundWorker()
		{
			if(backgroundThread != null)
			{
				backgroundThread.Elapsed -= this.BackgroundWorkerRunner;
				backgroundThread.Stop();
				backgroundThread.Dispose();
				backgroundThread = null;
			}
		}

		private void SendPendingMessages()
		{
			Queue<byte[]> messagesToSend;
			lock(outboundQueue)
			{
				// Copy and clear under the lock, so Send is not held up while the socket write
				// runs.
				messagesToSend = new Queue<byte[]>(outboundQueue);
				// make copies leave quickly here...

				outboundQueue.Clear();
			}
			if(messagesToSend.Count > 0)
			{
				// We're writing all pending message in one frame
				using(MemoryStream outboundStream = new MemoryStream())
				{
					using(BinaryWriter os = new BinaryWriter(outboundStream))
					{
						while(messagesToSend.Count > 0)
						{
							byte[] message = messagesToSend.Dequeue();
							// Writes the queued bytes as they are, adding no length prefix.
							os.Write(message);
						}
					}

					// All frames are written to memory, we can send
					byte[] bytes = outboundStream.ToArray();

					if(bytes.Length > 0)
						tcpStream.Write(bytes, 0, bytes.Length);
				}
			}
		}

		private void ReadAvailableData()
		{
			// Writing to stream involves a copy of received buffer, but it allows us to keep track of how many bytes remain to be read...
			using(MemoryStream inboundStream = new MemoryStream())
			{
				// Drains everything already received in 512-byte chunks into one growing stream.
				while(tcpStream != null && tcpStream.DataAvailable)
				{
					// Initial read into byte stream and read from it into bytes
					int bytesRead = tcpStream.Read(inboundBuffer, 0, INBOUND_SOCKET_READ_CHUNK_SIZE);
					if(bytesRead > 0)
					{
						lastReceived = Environment.TickCount64;
						inboundStream.Write(inboundBuffer, 0, bytesRead);

						// Rewind to the start of the bytes just written
						inboundStream.Position -= bytesRead;

						// inbound connection is either handshake reply of incoming message
						if(!isHandshaken)
						{
							this.ReadHandshake(inboundStream);
						}

						// Checked again rather than using else: when the reply ends partway
						// through a chunk, the bytes after it are parsed as messages in the same
						// pass.
						if(isHandshaken)
						{
							// Consumes available bytes and process them...
							this.ReadMessages(inboundStream);
						}

						// Clear up raw byte buffer for further processing...
						Array.Clear(inboundBuffer, 0, bytesRead);
					}
				}
			}
		}

		public void Send(byte[] message)
		{
			lock(outboundQueue)
			{
				outboundQueue.Enqueue(message);
			}
		}

		public void Disconnect()
		{
			bool status;
			Exception failureCause;
			DisconnectInternal(out status, out failureCause);
		}

		private void DisconnectInternal(out bool success, out Exception failureCause)
		{
			try
			{
				this.DisconnectInternal();
				success = true;
				failureCause = null;
			}
			catch(SocketException exception)
			{
				success = false;
				failureCause = exception;
			}
		}

		private void DisconnectInternal()
		{
			// Cleared first so a queued connect that has not run yet opens no socket.
			isConnecting = false;

			// Taken as a tick takes it, so no tick is using the stream while it closes. Before any
			// connect, or after a failed one, there is no client or no stream to close.
			lock(this)
			{
				this.StopBackgroundWorker();

				tcpClient?.Close();

				tcpStream?.Close();
				tcpStream = null;
				isHandshaken = false;

				lock(outboundQueue)
				{
					outboundQueue.Clear();
				}
			}
		}

		private void ReadHandshake(MemoryStream stream)
		{
			bool readHandshake = handshakeReader.ReadFromStream(stream);

			if(readHandshake)
			{
				isHandshaken = true;
				handshakeReader.Reset();

				if(OnTCPHandshakeComplete != null)
				{
					OnTCPHandshakeComplete(null);
				}
			}
		}

		private void ReadMessages(MemoryStream stream)
		{
			messageReader.ReadFromStream(stream);

			// Without a handler, parsed messages stay queued in the reader until a later call with
			// a handler, or until Reset.
			if(OnMessageReceived != null)
			{
				Queue<byte[]> messages = messageReader.ParsedMessages;
				while(messages.Count > 0)
				{
					byte[] message = messages.Dequeue();

					OnMessageReceived(message);
				}
			}
			else
			{
				Log.Warning("No OnMessageReceived handler registered. The following bytes were discarded.\r\n'{0}'", messageReader.ParsedMessages);
			}
		}
	}

	internal static class SocketExtensions
	{
		public static bool IsConnected(this Socket socket, int pollTime)
		{
			try
			{
				// Readable with zero bytes available means the peer closed the connection.
				// pollTime is in microseconds, so 100 is 0.1 ms. A failed or disposed socket
				// counts as disconnected.
				return !(socket.Poll(pollTime, SelectMode.SelectRead) && socket.Available == 0);
			}
			catch(SocketException)
			{
				return false;
			}
			catch(ObjectDisposedException)
			{
				return false;
			}
		}
	}
}
