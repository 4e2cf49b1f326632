/*
 * Pairs an outbound request with its sequence id and message type. TcpFrameEncoder writes
 * SequenceId as a big-endian int and MessageType as one byte ahead of the serialized request.
 */
using System;
using com.garrarel.snowstorm.communication.frame;
using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.snowstorm.communication.processable
{
	public class ProcessableOutboundMessage
	{
		private int _sequenceId;
		private AbstractRequest _request;
		private EMessageTypes _messageType;

		public ProcessableOutboundMessage(int sequenceId, AbstractRequest request, EMessageTypes messageType)
		{
			// Rejects a null request at construction.
			if (request == null) throw new ArgumentNullException(nameof(request));
			
			SequenceId = sequenceId;
			Request = request;
			MessageType = messageType;
		}

		public int SequenceId
		{
			get => this._sequenceId;
			// The setters are protected, so only subclasses can change these values after
			// construction.
			protected set => this._sequenceId = value;
		}

		public AbstractRequest Request
		{
			get => this._request;
			protected set => this._request = value;
		}

		public EMessageTypes MessageType
		{
			get => this._messageType;
			protected set => this._messageType = value;
		}

		public override string ToString()
		{
			return string.Format("[ProcessableOutboundMessage SequenceId='{0}', Request='{1}']", new object[] { this.SequenceId, this.Request });
		}
	}
}
