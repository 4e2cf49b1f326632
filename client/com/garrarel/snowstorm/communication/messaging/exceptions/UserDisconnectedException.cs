/*
 * Remote disconnect error. Being a UserException, its request gets an empty response that carries
 * it.
 */
namespace com.garrarel.snowstorm.communication.messaging.exceptions
{
	[allalor.common.typeregistry.RemoteClass(alias = "com.garrarel.snowstorm.communication.exception.UserDisconnectedException")]
	public class UserDisconnectedException : UserException
	{
		public UserDisconnectedException()
		{
			// ctor	
		}
	}
}
