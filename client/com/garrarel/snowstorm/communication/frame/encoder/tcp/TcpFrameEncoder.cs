using System;
using System.IO;
using com.garrarel.snowstorm.communication.frame;
using com.garrarel.snowstorm.communication.frame.encoder;
using com.garrarel.snowstorm.communication.processable;

namespace com.garrarel.snowstorm.communication.frame.encoder.tcp
{
	public class TcpFrameEncoder
	{
		/// <summary>
		/// Creates a new instance of the tcp encoder.
		/// </summary>
		public TcpFrameEncoder()
		{
		}

		/// <summary>
		/// Encodes a frame. The frame head is a 4byte size in big endian, followed by the sequence id,
		/// the message type and the serialized message.
		/// The size counts the 4 size bytes themselves along with the rest of the frame.
		/// </summary>
		/// <param name="writer">Writer.</param>
		/// <param name="message">Message to frame.</param>
		/// <param name="serializedMessage">Serialized message.</param>
		public void EncodeFrame(BinaryWriter writer, ProcessableOutboundMessage message, byte[] serializedMessage)
		{
			// The body goes into a buffer first so that its length is known before the size prefix
			// is written.
			using (MemoryStream ms = new MemoryStream())
			{
				using (BinaryWriter bw = new BinaryWriter(ms))
				{
					// write seqID and message type
					this.WriteSequenceId(bw, message);
					this.WriteMessageType(bw, message);
					
					// write frame content
					bw.Write(serializedMessage);
				}
				
				// determine frame content size
				byte[] content = ms.ToArray();
				int contentLength = content.Length;
				// add 4byte (= int size) because content size doesn't count himself
				int fullSize = contentLength + 4;

				// write frame (+fullSize, header, content)
				this.WriteIntBigEndian(writer, fullSize);
				writer.Write(content);
			}
		}

		private void WriteSequenceId(BinaryWriter writer, ProcessableOutboundMessage message)
		{
			this.WriteIntBigEndian(writer, message.SequenceId);
		}

		/// <summary>
		/// Writes an int to the specified binary writer in big endian.
		/// </summary>
		/// <param name="writer">The writer to use.</param>
		/// <param name="value">The value to write.</param>
		private void WriteIntBigEndian(BinaryWriter writer, int value)
		{
			byte[] arr = BitConverter.GetBytes(value);
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(arr);
			}
			writer.Write(arr);
		}

		private void WriteMessageType(BinaryWriter writer, ProcessableOutboundMessage message)
		{
			// Only one byte is written, so EMessageTypes values must fit in 0–255 to survive a
			// round trip through the decoder.
			writer.Write((byte) message.MessageType);
		}
	}
}
