/*
 * Exception that keeps an expected and a received content type string along with its message.
 */
using System;

namespace com.garrarel.snowstorm.communication.session.exception
{
	public class InvalidAuthenticationResponseContentTypeException : Exception
	{
		public readonly string ExpectedContentType;
		public readonly string ReceivedContentType;

		/// <summary>
		/// The received type comes before the expected one in the arguments.
		/// </summary>
		public InvalidAuthenticationResponseContentTypeException(string received, string expected, string message) : base(message)
		{
			ReceivedContentType = received;
			ExpectedContentType = expected;
		}
	}
}
