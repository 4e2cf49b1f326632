using System;
using System.Collections.Generic;
using System.IO;
using allalor.common.log;

namespace com.garrarel.snowstorm.communication.channel.tcp.readers
{
	/// <summary>
	/// Splits a byte stream into frames: a 4-byte big-endian length, then the payload. Partial
	/// headers and payloads carry over between calls, and completed payloads queue in
	/// ParsedMessages.
	/// </summary>
	public class TCPMessageReader : IDisposable
	{
		private const int MESSAGE_HEADER_SIZE = 4;

		private MemoryStream header;
		private MemoryStream message;
		private int messageLength;
		private bool readingHeader;
		private bool readingMessage;
		private Queue<byte[]> parsedMessages;

		public TCPMessageReader()
		{
			Reset();
		}

		public Queue<byte[]> ParsedMessages
		{
			get
			{
				return parsedMessages;
			}
			private set
			{
				parsedMessages = value;
			}
		}

		public void Dispose()
		{
			header.Close();
			header = null;
			message.Close();
			message = null;
			ParsedMessages.Clear();
			ParsedMessages = null;
		}

		public void Reset()
		{
			// Reset replaces the queue, so any messages not yet dequeued are dropped.
			ParsedMessages = new Queue<byte[]>();
			readingHeader = true;
			readingMessage = false;
			messageLength = 0;
			header = new MemoryStream(MESSAGE_HEADER_SIZE);
			message = new MemoryStream();
		}

		public void ReadFromStream(MemoryStream stream)
		{
			lock(this)
			{
				long bytesToRead = stream.Length - stream.Position;

				// As long as we have bytes to read
				while(bytesToRead > 0)
				{
					// Parsing header first. The entire message header must be in the buffer.
					if(readingHeader)
					{
						// Read until header is full or no more bytes to consume
						while(header.Length < MESSAGE_HEADER_SIZE && bytesToRead != 0)
						{
							header.WriteByte((byte)stream.ReadByte());
							bytesToRead--;
						}

						// If header is full, prepare to process it as such, otherwise just return...
						if(header.Length == MESSAGE_HEADER_SIZE)
						{
							// Prepare to read message in next iteration
							readingMessage = true;
							readingHeader = false;

							// Process the data in the header (first four bytes are size of message, big-endian)
							header.Position = 0;
							byte[] headerBytes = new byte[MESSAGE_HEADER_SIZE];
							header.Read(headerBytes, 0, headerBytes.Length);
							if(BitConverter.IsLittleEndian)
							{
								Array.Reverse(headerBytes);
							}

							messageLength = BitConverter.ToInt32(headerBytes, 0);
							// The length counts its own 4 header bytes, e.g. a header value of 10
							// means 6 payload bytes.
							messageLength -= MESSAGE_HEADER_SIZE;
							header.SetLength(0);

							// Might have received a message with no content, in this case, it means we read its header (size == 0) and should prepare to read the next.
							if(messageLength <= 0)
							{
								readingHeader = true;
								readingMessage = false;

								continue; // The bytes after it start the next header
							}

							// If we came back for more in the message, yes, this can happen...
							message.SetLength(0);
						}
					}

					// If we're reading a message now, says so at the very beginning and if buffer is full and doesn't end there is in fact another to read!
					if(readingMessage)
					{
						// Guards against throwing an exception if we try to read more than what we have left in the stream
						int chunkSize = bytesToRead < messageLength ? (int)bytesToRead : messageLength;

						// Never read a chunk that exceeds asked message length
						int remainingByteToReadForThisMessage = (int)(messageLength - message.Length);
						// Example: messageLength 100, 60 bytes already buffered and 80 available
						// gives a chunk of 40. The other 40 bytes stay in the stream for the next
						// header.
						chunkSize = chunkSize > remainingByteToReadForThisMessage ? remainingByteToReadForThisMessage : chunkSize;

						bytesToRead -= chunkSize;
						byte[] messageChunk = new byte[chunkSize];
						stream.Read(messageChunk, 0, chunkSize);
						message.Write(messageChunk, 0, messageChunk.Length);

						// Did we finish reading a message ? Prepare for next read then!
						if(message.Length == messageLength)
						{
							// Prepare for reading next message (more can be available on the same stream)
							readingHeader = true;
							readingMessage = false;

							// Extract the message and add it to the list
							message.Position = 0;
							// ToArray copies, so clearing the buffer afterwards does not touch the
							// queued message.
							byte[] receivedMessage = message.ToArray();
							message.SetLength(0);

							ParsedMessages.Enqueue(receivedMessage);
						}
					}
				}
			}
		}
	}
}
