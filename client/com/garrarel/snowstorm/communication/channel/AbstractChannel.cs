using System;
using System.Net;
using com.garrarel.snowstorm.communication.application;
using com.garrarel.snowstorm.communication.channel.config;
using com.garrarel.snowstorm.communication.codec;
using com.garrarel.snowstorm.communication.driver;
using com.garrarel.snowstorm.communication.frame;
using com.garrarel.snowstorm.communication.processable;
using com.garrarel.snowstorm.communication.protocol;
using com.garrarel.snowstorm.communication.session;
using com.garrarel.snowstorm.communication.task;

namespace com.garrarel.snowstorm.communication.channel
{
	/// <summary>
	/// Connect runs the HTTP handshake, whose answer gives the driver the session, this channel the
	/// end point and the codec the compression flag, then ConnectImpl. Callbacks and events run
	/// during the driver's Update().
	/// </summary>
	public abstract class AbstractChannel : IDisposable
	{
		private volatile bool connected;
		private volatile bool disconnecting;
		private readonly AbstractCodec driverMessagesCodec = new AMFCodec();

		protected AbstractChannel(CommunicationDriverBase driver, Application application, AbstractCodec gameMessagesCodec, Protocol protocol, ChannelConfiguration configuration, bool debug)
		{
			Driver = driver;
			Application = application;
			GameMessagesCodec = gameMessagesCodec;
			Protocol = protocol;
		}

		public event Action<AbstractChannel> OnConnected;
		public event Action<AbstractChannel, EConnectionLossCause> OnConnectionLost;

		public CommunicationDriverBase Driver { get; private set; }
		public Application Application { get; private set; }
		public AbstractCodec GameMessagesCodec { get; private set; }
		public Protocol Protocol { get; private set; }
		public IPEndPoint RemoteEndPoint { get; private set; }

		public bool Connected { get { return connected; } }
		public bool Disconnecting { get { return disconnecting; } }

		/// <summary>
		/// completionCallback gets null once connected, else the exception of the failed step.
		/// reuseExistingSession false asks the server for a new session.
		/// </summary>
		public void Connect(SessionAuthenticator authenticator, Action<Exception> completionCallback, bool reuseExistingSession = true)
		{
			authenticator.Authenticate(this, (status, exception, response) =>
			{
				if (exception != null)
				{
					OnConnectDone(exception, completionCallback);
					return;
				}

				Driver.Session = response.Session;
				RemoteEndPoint = response.GameServerAddress;
				GameMessagesCodec.UseCompression = response.UseCompression;

				ConnectImpl(connectException => OnConnectDone(connectException, completionCallback));
			}, reuseExistingSession);
		}

		private void OnConnectDone(Exception exception, Action<Exception> completionCallback)
		{
			connected = exception == null;

			Driver.QueueToUpdateLoop(() =>
			{
				if (exception == null && OnConnected != null) OnConnected(this);
				if (completionCallback != null) completionCallback(exception);
			});
		}

		public void Disconnect()
		{
			if (!connected) return;

			disconnecting = true;
			DisconnectImpl(() =>
			{
				connected = false;
				disconnecting = false;
				// Tasks still waiting for a response are dropped with the connection.
				RequestTaskCache.Clear();
			});
		}

		protected void RaiseConnectionLost(EConnectionLossCause cause)
		{
			connected = false;
			Driver.QueueToUpdateLoop(() =>
			{
				if (OnConnectionLost != null) OnConnectionLost(this, cause);
			});
		}

		protected void RaiseMessageReceived(ProcessedInboundMessage message)
		{
			Driver.MessageReceived(message);
		}

		/// <summary>
		/// Driver messages have a codec of their own, never compressed.
		/// </summary>
		protected AbstractCodec GetCodecForMessageType(EMessageTypes messageType)
		{
			return messageType == EMessageTypes.DriverMessage ? driverMessagesCodec : GameMessagesCodec;
		}

		internal void SendMessage(ProcessableOutboundMessage message)
		{
			SendMessageImpl(message);
		}

		protected abstract void ConnectImpl(Action<Exception> completionCallback);

		protected abstract void DisconnectImpl(Action completionCallback);

		protected abstract void SendMessageImpl(ProcessableOutboundMessage message);

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
