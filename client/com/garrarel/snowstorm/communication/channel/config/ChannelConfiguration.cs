/*
 * The constructor is protected, so outside code gets an instance through Builder; a Builder field
 * never assigned stays 0 and reaches the instance unchanged.
 */
namespace com.garrarel.snowstorm.communication.channel.config
{
	/// <summary>
	/// Heartbeat settings, in milliseconds; 0 turns either off.
	/// </summary>
	public class ChannelConfiguration
	{
		public readonly uint HeartbeatDelay;
		public readonly uint HeartbeatTimeout;

		protected ChannelConfiguration(uint heartbeatDelay, uint heartbeatTimeout)
		{
			HeartbeatDelay = heartbeatDelay;
			HeartbeatTimeout = heartbeatTimeout;
		}

		public class Builder
		{
			public uint HeartbeatDelay;
			public uint HeartbeatTimeout;

			/// <summary>
			/// Copies both fields as they stand, with no checks, so any uint passes.
			/// </summary>
			public ChannelConfiguration Build()
			{
				return new ChannelConfiguration(HeartbeatDelay, HeartbeatTimeout);
			}
		}
	}
}
