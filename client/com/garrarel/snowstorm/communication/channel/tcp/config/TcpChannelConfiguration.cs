/*
 * Immutable TCP channel settings; Builder checks them and also sets the heartbeat delay and
 * timeout through the base configuration.
 */
using com.garrarel.snowstorm.communication.channel.config;


namespace com.garrarel.snowstorm.communication.channel.tcp.config
{
	public class TcpChannelConfiguration : ChannelConfiguration
	{
		/// <summary>
		/// Interval, in milliseconds, of the client's polling timer.
		/// </summary>
		public readonly int ConnectionPollRate;
		/// <summary>
		/// Used as both the socket's send timeout and its receive timeout.
		/// </summary>
		public readonly int WriteTimeout;

		protected TcpChannelConfiguration(int connectionPollRate, int connectionTimeOut, uint heartBeatDelay, uint heartBeatTimeout) :
			base(heartBeatDelay, heartBeatTimeout)
		{
			ConnectionPollRate = connectionPollRate;
			WriteTimeout = connectionTimeOut;
		}

		public new class Builder : ChannelConfiguration.Builder
		{
			public int ConnectionPollRate;

			[System.Obsolete("Use WriteTimeout instead.")]
			public int ConnectionTimeOut;
			public int WriteTimeout;

			/// <summary>
			/// Build rejects any value below 1 for either setting; a ConnectionTimeOut of 500 with
			/// WriteTimeout left at 0 yields a WriteTimeout of 500.
			/// </summary>
			public new TcpChannelConfiguration Build()
			{
				if(ConnectionPollRate <= 0)
					throw new System.ArgumentOutOfRangeException("ConnectionPollRate", "ConnectionPollRate needs to be > 0.");

				// For backwards-compatibility.
				if(ConnectionTimeOut > 0 && WriteTimeout == 0)
					WriteTimeout = ConnectionTimeOut;
				if(WriteTimeout <= 0)
					throw new System.ArgumentOutOfRangeException("WriteTimeout", "WriteTimeout needs to be > 0 (usually ~500).");

				return new TcpChannelConfiguration(ConnectionPollRate, WriteTimeout, HeartbeatDelay, HeartbeatTimeout);
			}
		}
	}
}
