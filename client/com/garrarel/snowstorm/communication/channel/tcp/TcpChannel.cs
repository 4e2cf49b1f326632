/*
 * A client TCP channel that turns outbound messages into length-prefixed frames queued on a
 * SnowstormTcpClient and turns inbound frames back into messages. Connecting takes two stages: the
 * client opens the socket, then this channel queues a text handshake and completes the caller's
 * callback only when the client reports the handshake result. Each inbound frame is decoded into
 * sequence id, type and content, and a codec chosen by message type deserializes it. Driver
 * messages stop here; all others are raised to the application. Connection losses from the client
 * are passed on only while the channel counts itself connected.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using com.garrarel.snowstorm.communication.application;
using com.garrarel.snowstorm.communication.channel.tcp.config;
using com.garrarel.snowstorm.communication.codec;
using com.garrarel.snowstorm.communication.codec.attributes;
using com.garrarel.snowstorm.communication.driver;
using com.garrarel.snowstorm.communication.frame;
using com.garrarel.snowstorm.communication.frame.decoder.tcp;
using com.garrarel.snowstorm.communication.frame.encoder.tcp;
using com.garrarel.snowstorm.communication.processable;
using com.garrarel.snowstorm.communication.protocol;
using allalor.common.log;

namespace com.garrarel.snowstorm.communication.channel.tcp
{
	/// <summary>
	/// A client-side TCP channel.
	/// <para>
	///	Codec should be a TcpCodec.
	/// </para>
	/// </summary>
	public class TcpChannel : AbstractChannel
	{
		/// <summary>
		/// Kept with its TCP type so SnowstormTcpClient can read the poll rate, write timeout and
		/// heartbeat settings through the channel.
		/// </summary>
		public readonly TcpChannelConfiguration Configuration;

		protected TcpFrameDecoder frameDecoder;
		protected TcpFrameEncoder frameEncoder;
		protected SnowstormTcpClient tcpClient;

		public TcpChannel(CommunicationDriverBase driver, Application application, AbstractCodec gameMessagesCodec, TcpChannelConfiguration configuration, bool debug)
			: base(driver, application, gameMessagesCodec, EProtocol.Tcp, configuration, debug)
		{
			this.Configuration = configuration;
			// The client gets this channel so it can reach Configuration and Driver from its timer
			// ticks.
			this.tcpClient = new SnowstormTcpClient(this);

			this.tcpClient.OnConnectionLost += this.tcpClient_OnConnectionLost;
			this.tcpClient.OnMessageReceived += this.tcpClient_OnMessageReceived;

			this.frameEncoder = new TcpFrameEncoder();
			this.frameDecoder = new TcpFrameDecoder();
		}

		/// <summary>
		/// Handlers are removed before the client is disposed, so the disposed client holds no
		/// reference back to this channel through its events.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				this.tcpClient.OnConnectionLost -= this.tcpClient_OnConnectionLost;
				this.tcpClient.OnMessageReceived -= this.tcpClient_OnMessageReceived;

				tcpClient.Dispose();
				tcpClient = null;
			}

			base.Dispose(disposing);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "It's caught.")]
		protected virtual void tcpClient_OnConnectionLost(EConnectionLossCause cause)
		{
			// A loss reported while not connected, or while a requested disconnect is in progress,
			// is dropped, so a close the channel started is not reported as a loss.
			if(Connected && !Disconnecting) RaiseConnectionLost(cause);
		}

		protected virtual void tcpClient_OnMessageReceived(byte[] receivedContent)
		{
			ProcessedInboundMessage processedInboundMessage;
			try
			{
				processedInboundMessage = PrepareMessage(receivedContent);
			}
			catch(TypeLoadException e)
			{
				// Both failures are logged and rethrown, so they leave this handler and reach the
				// client's receive path.
				Log.Error("Failed to instantiate inbound message class, reason follows :: {0}", e.InnerException != null ? e.InnerException.Message : e.Message);
				throw;
			}
			catch(Exception e)
			{
				// ByteArrayToString writes each byte in decimal, joined by commas: the bytes {1,
				// 255} log as "1,255".
				Log.Error("Failed to deserialize inbound message\n\tCaught exception = {0}\n\tBytes deserialized = '{1}'.", e, ByteArrayToString(receivedContent));
				throw;
			}

			// Driver frames only keep the connection alive; the game's handler never sees them.
			if(processedInboundMessage.MessageType == EMessageTypes.DriverMessage)
			{
				return;
			}

			this.RaiseMessageReceived(processedInboundMessage);
		}

		private string ByteArrayToString(byte[] bytes)
		{
			if(bytes == null)
			{
				return string.Empty;
			}

			string[] convertedStringsBytes = bytes.Select((b => b.ToString())).ToArray();
			return String.Join(",", convertedStringsBytes);
		}

		protected override void ConnectImpl(Action<Exception> completionCallback)
		{
			// The socket connect runs first; only when it succeeds does the handshake start.
			this.tcpClient.Connect(this.RemoteEndPoint, exception =>
			{
				if(exception == null)
				{
					// Set to null first so the lambda can name itself and unsubscribe on its first
					// call; a later connect then cannot complete this callback a second time.
					Action<Exception> tcpHandshakeHandler = null;
					tcpHandshakeHandler += (tcpHandshakeException) =>
					{
						this.tcpClient.OnTCPHandshakeComplete -= tcpHandshakeHandler;
						completionCallback(tcpHandshakeException);
					};
					// Subscribed before the handshake is queued, so a reply read on the next tick
					// always finds the handler.
					this.tcpClient.OnTCPHandshakeComplete += tcpHandshakeHandler;
					// Send only queues the bytes; the client writes them on its next timer tick.
					this.tcpClient.Send(this.PrepareHandshakeMessage());
				}
				else
				{
					completionCallback(exception);
				}
			});
		}

		protected virtual byte[] PrepareHandshakeMessage()
		{
			StringBuilder messageContent = new StringBuilder();

			// The handshake is CRLF-terminated "Name: value" lines closed by an empty line; the
			// Token line, for example, is followed by Application, Version and Content-Type.
			messageContent.AppendFormat("{0}: {1}\r\n", "Token", Driver.Session.AccessToken);
			messageContent.AppendFormat("{0}: {1}\r\n", "Application", Application.Name);
			messageContent.AppendFormat("{0}: {1}\r\n", "Version", Application.Version);
			messageContent.AppendFormat("{0}: {1}\r\n", "Content-Type", GameMessagesCodec.ContentType.HeaderRepresentation);
			messageContent.Append("\r\n");

			string messageContentAsString = messageContent.ToString();
			return Encoding.UTF8.GetBytes(messageContentAsString);
		}

		protected override void DisconnectImpl(Action completionCallback)
		{
			// A SocketException thrown while closing is absorbed by the client, so in that case
			// the callback still runs.
			tcpClient.Disconnect();
			completionCallback();
		}

		protected virtual ProcessedInboundMessage PrepareMessage(byte[] receivedContent)
		{
			// Decoding selects the codec per frame, so driver and game messages may use different
			// codecs on one channel.
			TcpFrameDecoder.Frame f = frameDecoder.Decode(receivedContent);
			AbstractCodec codec = GetCodecForMessageType(f.MessageType);
			object messageContentObject = codec.Deserialize(f.MessageContent, this);

			return new ProcessedInboundMessage(this, f.SequenceId, f.MessageType, messageContentObject);
		}

		protected byte[] PrepareMessage(ProcessableOutboundMessage message)
		{
			// Finally serialize game message...
			using(MemoryStream outboundStream = new MemoryStream())
			{
				// The writer closes the stream when disposed; MemoryStream.ToArray still returns
				// the bytes after that.
				using(BinaryWriter binaryWriter = new BinaryWriter(outboundStream))
				{
					AbstractCodec codec = GetCodecForMessageType(message.MessageType);
					byte[] serializedmessage = codec.Serialize(message, this);
					this.frameEncoder.EncodeFrame(binaryWriter, message, serializedmessage);
				}

				return outboundStream.ToArray();
			}
		}

		protected override void SendMessageImpl(ProcessableOutboundMessage message)
		{
			// A null or empty result is logged and not queued.
			byte[] messageContent = PrepareMessage(message);

			if(messageContent != null)
			{
				if(messageContent.Length > 0)
				{
					// Queued only: the client sends every queued frame together in one write on
					// its next tick.
					tcpClient.Send(messageContent);
				}
				else
				{
					Log.Error("Trying to send empty message.");
				}
			}
			else
			{
				Log.Error("Processing error, result was expected to be a byte[].");
			}
		}
	}
}
