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
	/// A connection to the game server. Connect runs the HTTP handshake first: its answer gives the
	/// driver the session, this channel the end point and the codec the compression flag; then
	/// ConnectImpl opens the transport. Callbacks and events run during the driver's Update().
	/// </summary>
	public abstract class AbstractChannel : IDisposable
	{
		private volatile bool connected;
		private volatile bool connecting;
		private volatile bool disconnecting;
		private readonly AbstractCodec driverMessagesCodec = new AMFCodec();

		protected AbstractChannel(CommunicationDriverBase driver, Application application, AbstractCodec gameMessagesCodec, Protocol protocol, ChannelConfiguration configuration, bool debug)
		{
			if (driver == null) throw new ArgumentNullException(nameof(driver));
			if (application == null) throw new ArgumentNullException(nameof(application));
			if (gameMessagesCodec == null) throw new ArgumentNullException(nameof(gameMessagesCodec));
			if (protocol == null) throw new ArgumentNullException(nameof(protocol));
			if (configuration == null) throw new ArgumentNullException(nameof(configuration));

			Driver = driver;
			Application = application;
			GameMessagesCodec = gameMessagesCodec;
			Protocol = protocol;
			Debug = debug;
		}

		public event Action<AbstractChannel> OnConnected;
		public event Action<AbstractChannel, EConnectionLossCause> OnConnectionLost;

		public CommunicationDriverBase Driver { get; private set; }
		public Application Application { get; private set; }
		public AbstractCodec GameMessagesCodec { get; private set; }
		public Protocol Protocol { get; private set; }
		public bool Debug { get; private set; }
		public IPEndPoint RemoteEndPoint { get; private set; }

		public bool Connected { get { return connected; } }
		public bool Disconnecting { get { return disconnecting; } }

		/// <summary>
		/// completionCallback gets null once connected, else the exception of the failed step.
		/// reuseExistingSession false asks the server for a new session.
		/// </summary>
		public void Connect(SessionAuthenticator authenticator, Action<Exception> completionCallback, bool reuseExistingSession = true)
		{
			if (authenticator == null) throw new ArgumentNullException(nameof(authenticator));
			if (connected || connecting) throw new InvalidOperationException("Channel is already connected or connecting.");

			connecting = true;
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
			connecting = false;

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
