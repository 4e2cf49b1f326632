/*
 * The HTTP handshake failure; its one constructor always takes the server's error code.
 */
using com.garrarel.snowstorm.communication.channel.exception;

namespace com.garrarel.snowstorm.communication.channel.http.exception
{
	public class HttpHandshakeException : AbstractHandshakeException
	{
		public HttpHandshakeException(string message, int errorCode)
			: base(message, errorCode) { }
	}
}
