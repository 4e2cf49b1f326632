/*
 * Parses the server's handshake reply byte by byte, possibly across several calls, until an empty
 * line ends it. Lines must end with CRLF; a lone CR or LF throws. The reply's first three
 * characters are its status, and anything but 200 throws. Bytes after the reply stay unread in the
 * stream, where SnowstormTcpClient's message reader picks them up.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using com.garrarel.snowstorm.communication.channel.tcp.exception;
using com.garrarel.snowstorm.communication.channel.tcp.readers.exceptions;

namespace com.garrarel.snowstorm.communication.channel.tcp.readers
{
	public class TCPHandshakeReader : IDisposable
	{
		/// <summary>
		/// Holds the reply text read so far, kept across calls until the reply ends.
		/// </summary>
		private MemoryStream headerContentBuffer;
		/// <summary>
		/// True right after a CRLF; a second CRLF at once ends the reply.
		/// </summary>
		private bool isNewline;
		/// <summary>
		/// 1 after a CR that has not yet been followed by its LF, otherwise 0.
		/// </summary>
		private int readDelimiterBytes;

		public TCPHandshakeReader()
		{
			Reset();
		}

		public void Dispose()
		{
			headerContentBuffer.Close();
			headerContentBuffer = null;
		}

		public void Reset()
		{
			headerContentBuffer = new MemoryStream();
			readDelimiterBytes = 0;
			isNewline = false;
		}

		/// <summary>
		/// Reads the handshake reply from the stream.
		/// </summary>
		/// <param name="stream">Stream positioned at the unread bytes.</param>
		/// <returns>True if handshake reply read and processed, false otherwise.</returns>
		public bool ReadFromStream(MemoryStream stream)
		{
			while(stream.Position < stream.Length)
			{
				byte b = (byte)stream.ReadByte();

				if(b == TCPMessageConstants.CARRIAGE_RETURN)
				{
					if(readDelimiterBytes == 1)
					{
						throw new TCPHandshakeReaderException("Invalid \\r\\r sequence read in handshake reply.");
					}

					Debug.Assert(readDelimiterBytes == 0);

					readDelimiterBytes = 1;
				}
				else if(b == TCPMessageConstants.NEWLINE)
				{
					if(readDelimiterBytes == 0)
					{
						throw new TCPHandshakeReaderException("Read newline without a carriage return in handshake reply.");
					}

					Debug.Assert(readDelimiterBytes == 1);

					if(isNewline)
					{
						// Reached on the second CRLF in a row: for "200 OK\r\n\r\n" the buffer
						// holds "200 OK" and the status is 200.
						string headerContent = Encoding.UTF8.GetString(headerContentBuffer.ToArray());
						headerContent = headerContent.Trim();

						// Discard the buffer.
						headerContentBuffer.SetLength(0);

						if(headerContent.Length < 3)
						{
							throw new TCPHandshakeReaderException("Handshake reply too short.");
						}

						// The first three characters must be digits; text such as "2x0" makes
						// int.Parse throw a FormatException.
						int status = int.Parse(headerContent.Substring(0, 3));
						if(status != 200)
						{
							throw new TCPHandshakeException(headerContent, status);
						}

						// Prepare for next messages...
						readDelimiterBytes = 0;
						// Returns at once, leaving any bytes after the reply in the stream for the
						// caller.
						return true;
					}

					// First line break, a second one ends the reply; keep reading
					isNewline = true;
					readDelimiterBytes = 0;
				}
				else
				{
					if(readDelimiterBytes == 1)
					{
						throw new TCPHandshakeReaderException("Read carriage return without a newline in handshake reply");
					}

					// A stored line break is written back only once more content follows, so
					// multi-line replies keep their CRLFs and the final one is not stored.
					if(isNewline)
					{
						isNewline = false;
						headerContentBuffer.WriteByte(Convert.ToByte('\r'));
						headerContentBuffer.WriteByte(Convert.ToByte('\n'));
					}

					headerContentBuffer.WriteByte(b);
				}
			}

			return false; // No handshake in stream.
		}
	}
}
