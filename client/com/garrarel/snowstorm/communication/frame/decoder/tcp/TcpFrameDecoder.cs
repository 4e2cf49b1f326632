/*
 * Splits a received TCP frame body into a big-endian sequence id, one message type byte and the
 * remaining payload, returned together as a Frame. The input must start at the sequence id,
 * matching the bytes TcpFrameEncoder writes after its size prefix.
 */
using System;
using System.IO;
using com.garrarel.snowstorm.communication.frame;

namespace com.garrarel.snowstorm.communication.frame.decoder.tcp
{
	public class TcpFrameDecoder
	{
		public struct Frame
		{
			public readonly int SequenceId;
			public readonly EMessageTypes MessageType;
			public readonly byte[] MessageContent;

			public Frame(int sequenceId, EMessageTypes messageType, byte[] content)
			{
				SequenceId = sequenceId;
				MessageType = messageType;
				MessageContent = content;
			}

			public override string ToString()
			{
				return string.Format("[TcpFrame SequenceId={0}, MessageType={1}]", SequenceId, MessageType);
			}
		}

		public TcpFrameDecoder()
		{
		}

		/// <summary>
		/// Reads the incoming byte[] array into from its header and return its content (wihtout the header).
		/// </summary>
		/// <returns>The received content.</returns>
		/// <param name="receivedContent">Received content.</param>
		public Frame Decode(byte[] receivedContent)
		{
			using (var ms = new MemoryStream(receivedContent))
			{
				using (var reader = new BinaryReader(ms))
				{
					var sequenceId = ReadIntBigEndian(reader);
					var messageType = (EMessageTypes) reader.ReadByte();
					// Takes every byte after the type byte, so if nothing follows, the content is
					// an empty array.
					var content = reader.ReadBytes((int) (ms.Length - ms.Position));
					
					return new Frame(sequenceId, messageType, content);
				}
			}
		}

		private int ReadIntBigEndian(BinaryReader reader)
		{
			// On little-endian hosts the bytes are reversed, so 00 00 01 02 becomes 02 01 00 00
			// and reads as 258. With fewer than four bytes, ToInt32 throws.
			var bytes = reader.ReadBytes(4);
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(bytes);
			}
			return BitConverter.ToInt32(bytes, 0);
		}
	}
}
