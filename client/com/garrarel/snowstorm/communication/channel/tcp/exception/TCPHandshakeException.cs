/*
 * Handshake failure; its error code carries the status of a non-200 reply.
 */
using com.garrarel.snowstorm.communication.channel.exception;

namespace com.garrarel.snowstorm.communication.channel.tcp.exception
{
	public class TCPHandshakeException : AbstractHandshakeException
	{
		public TCPHandshakeException(string message)
			: base(message) { }

		public TCPHandshakeException(string message, int errorCode)
			: base(message, errorCode) { }
	}
}
