/*
 * Client exception type with no fields or message of its own.
 */
using com.garrarel.snowstorm.communication.messaging.exceptions;

namespace com.garrarel.snowstorm.rpc.messaging.exception
{
	public class ForbiddenException : ClientException
	{
		public ForbiddenException()
		{
		}
	}
}
