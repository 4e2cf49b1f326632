/*
 * Abstract common parent of ClientException and ServerException under AppException.
 */
namespace com.garrarel.snowstorm.communication.messaging.exceptions
{
	public abstract class ClientServerException : AppException
	{
		protected ClientServerException()
		{
		}
	}
}
