/*
 * AMF codec: the request is serialized with AmfUtils, then compressed with an LZ4 length prefix
 * when UseCompression is set; decoding reverses both steps.
 */
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.contenttype;
using com.garrarel.snowstorm.communication.processable;
using Snowstorm.Serialization.Amf;

namespace com.garrarel.snowstorm.communication.codec
{
	public class AMFCodec : AbstractCodec
	{
		public AMFCodec() : base(EContentType.AMF)
		{
		}

		public override byte[] Serialize(ProcessableOutboundMessage message, AbstractChannel channel)
		{
			return TryCompress(AmfUtils.Serialize(message.Request));
		}

		public override object Deserialize(byte[] messageContent, AbstractChannel channel)
		{
			return AmfUtils.Deserialize(TryDecompress(messageContent));
		}
	}
}
