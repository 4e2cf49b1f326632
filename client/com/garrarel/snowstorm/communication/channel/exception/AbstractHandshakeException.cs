using System;

namespace com.garrarel.snowstorm.communication.channel.exception
{
	/// <summary>
	/// ErrorCode holds the status the server answered, 0 when there was none.
	/// </summary>
	public abstract class AbstractHandshakeException : Exception
	{
		public readonly int ErrorCode;

		protected AbstractHandshakeException(string message) : base(message)
		{
		}

		protected AbstractHandshakeException(string message, int errorCode) : base(message)
		{
			ErrorCode = errorCode;
		}
	}
}
