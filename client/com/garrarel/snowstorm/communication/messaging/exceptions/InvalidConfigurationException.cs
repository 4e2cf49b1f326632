/*
 * Remote configuration error. As a ServerException, it follows the handler's server exception
 * path.
 */
namespace com.garrarel.snowstorm.communication.messaging.exceptions
{
	[allalor.common.typeregistry.RemoteClass(alias = "com.garrarel.snowstorm.communication.exception.InvalidConfigurationException")]
	public class InvalidConfigurationException : ServerException
	{
		public InvalidConfigurationException()
		{
			// ctor	
		}
	}
}
