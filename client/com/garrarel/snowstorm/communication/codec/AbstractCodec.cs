/*
 * Base for message codecs: a non-null content type plus optional LZ4 compression. Compressed data
 * is a 4-byte big-endian uncompressed length followed by the LZ4 block. Subclasses call
 * TryCompress after serializing and TryDecompress before deserializing, and both return the input
 * unchanged when compression is off.
 */
using System;
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.codec.attributes;
using com.garrarel.snowstorm.communication.contenttype;
using com.garrarel.snowstorm.communication.processable;
using LZ4;

namespace com.garrarel.snowstorm.communication.codec
{
	public abstract class AbstractCodec
	{
		private ContentType contentType;
		private bool useCompression;

		/// <summary>
		/// Size of the big-endian uncompressed-length prefix.
		/// </summary>
		public const int COMPRESSED_LENGTH_HEADER_SIZE = 4;
		
		protected AbstractCodec(ContentType contentType)
		{
			if(contentType == null)
				throw new ArgumentNullException("contentType");

			ContentType = contentType;
		}
		
		public ContentType ContentType
		{
			get
			{
				return contentType;
			}
			private set
			{
				contentType = value;
			}
		}
		
		public bool UseCompression
		{
			get
			{
				return useCompression;
			}
			// Only code in this assembly can turn compression on or off.
			internal set
			{
				useCompression = value;
			}
		}

		public abstract byte[] Serialize(ProcessableOutboundMessage message, AbstractChannel channel);

		public abstract object Deserialize(byte[] messageContent, AbstractChannel channel);

		protected virtual byte[] TryCompress(byte[] data)
		{
			if(UseCompression)
			{
				// This doesn't write the rest of the output if the DEFAULT output buffer is bigger than what is needed...
				int uncompressedLength = data.Length;
				// Sized for the worst case, so Encode32 always has room; only the first length
				// bytes are copied out.
				byte[] outputBuffer = new byte[LZ4Codec.MaximumOutputLength(uncompressedLength)];
				int length = LZ4Codec.Encode32(data, 0, uncompressedLength, outputBuffer, 0, outputBuffer.Length);

				// Length prefix is big-endian
				byte[] lengthBytes = BitConverter.GetBytes(uncompressedLength);
				if(BitConverter.IsLittleEndian) Array.Reverse(lengthBytes);
				// Example: 10 input bytes that compress to 7 give an 11-byte result whose prefix
				// is 00 00 00 0A.
				byte[] completeByteArray = new byte[lengthBytes.Length + length];
				
				Buffer.BlockCopy(lengthBytes, 0, completeByteArray, 0, lengthBytes.Length);
				Buffer.BlockCopy(outputBuffer, 0, completeByteArray, lengthBytes.Length, length);
				return completeByteArray;
			}
			// else
			return data;
		}

		protected virtual byte[] TryDecompress(byte[] data)
		{
			if(UseCompression)
			{
				// Length prefix is big-endian
				if(BitConverter.IsLittleEndian) Array.Reverse(data, 0, COMPRESSED_LENGTH_HEADER_SIZE);
				int decompressedLength = BitConverter.ToInt32(data, 0);
				int contentLength = data.Length - COMPRESSED_LENGTH_HEADER_SIZE;

				// An LZ4 block cannot expand to more than 255 times its compressed size
				if(decompressedLength < 0 || (long)decompressedLength > (long)contentLength * 255L)
					throw new ArgumentException("Decompressed length " + decompressedLength + " is out of range for " + contentLength + " compressed bytes.", "data");

				// For an 11-byte input, contentLength is 7, so the declared length must lie
				// between 0 and 1785.
				return LZ4Codec.Decode32(data, COMPRESSED_LENGTH_HEADER_SIZE, contentLength, decompressedLength);
			}
			// else
			return data;
		}
	}
}
