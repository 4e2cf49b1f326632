/*
 * Carries a driver message type and optional extra bytes as an AbstractRequest, so it fits where
 * ProcessableOutboundMessage expects a request.
 */
using System;
using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.snowstorm.communication.messaging.driver
{
	internal class DriverMessage : AbstractRequest
	{
		public readonly DriverMessageTypes Type;
		public readonly byte[] ExtraContent;

		/// <summary>
		/// For the codec, which creates the message before it sets the fields.
		/// </summary>
		private DriverMessage()
		{
		}

		public DriverMessage(DriverMessageTypes type)
		{
			Type = type;
			ExtraContent = null;
		}

		public DriverMessage(DriverMessageTypes type, byte[] extraContent)
		{
			Type = type;
			ExtraContent = extraContent;
		}

		public override string ToString()
		{
			// Formats the array with its own ToString, so this prints the array's type name, not
			// its bytes, and prints nothing when ExtraContent is null.
			return string.Format("[DriverMessage Type='{0}', ExtraContent='{1}']", Type, ExtraContent);
		}
	}
}
