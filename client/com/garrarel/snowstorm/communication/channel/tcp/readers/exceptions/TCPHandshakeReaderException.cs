/*
 * Handshake failure caused by a malformed reply rather than by a non-200 status.
 */
using com.garrarel.snowstorm.communication.channel.tcp.exception;

namespace com.garrarel.snowstorm.communication.channel.tcp.readers.exceptions
{
	public class TCPHandshakeReaderException : TCPHandshakeException
	{
		public TCPHandshakeReaderException(string message) : base(message)
		{
		}
	}
}
