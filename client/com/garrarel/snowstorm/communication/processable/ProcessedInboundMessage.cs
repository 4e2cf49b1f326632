/*
 * Holds one decoded inbound message and the channel it came on. InboundMessageHandler chooses its
 * path from the runtime type of ReceivedData and matches responses and exceptions to tasks by
 * SequenceId.
 */
using System;
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.frame;

namespace com.garrarel.snowstorm.communication.processable
{
	public class ProcessedInboundMessage
	{
		public readonly EMessageTypes MessageType;
		public readonly int SequenceId;
		public readonly object ReceivedData;
		public readonly AbstractChannel Channel;

		public ProcessedInboundMessage(AbstractChannel channel, int sequenceId, EMessageTypes messageType, object receivedData)
		{
			// These checks keep ToString and OnUnknownMessageType, which call methods on
			// ReceivedData, from failing on null.
			if (channel == null) throw new ArgumentNullException(nameof(channel));
			if (receivedData == null) throw new ArgumentNullException(nameof(receivedData));
			
			Channel = channel;
			SequenceId = sequenceId;
			MessageType = messageType;
			ReceivedData = receivedData;
		}

		public override string ToString()
		{
			return string.Format("[ProcessedInboundMessage SequenceId='{0}', ReceivedData='{1}']", new object[] { this.SequenceId, this.ReceivedData.ToString() });
		}
	}
}
