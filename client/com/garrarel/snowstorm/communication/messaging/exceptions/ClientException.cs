/*
 * Local mirror of a remote client exception, matched by its RemoteClass alias. A cause of the same
 * type lets a chain be carried.
 */
namespace com.garrarel.snowstorm.communication.messaging.exceptions
{
	[allalor.common.typeregistry.RemoteClass(alias = "com.garrarel.snowstorm.communication.exception.ClientException")]
	public class ClientException : ClientServerException
	{
		public ClientException cause;

		public ClientException()
		{
			// ctor	
		}

		override public string ToString()
		{
			// A non-null cause is formatted through this same method, so a chain prints nested.
			return string.Format("[ClientException name='{0}', stackMessage='{1}', message='{2}', suppressed='{3}', localizedMessage='{4}', cause='{5}']", new object[] { this.name, this.stackMessage, this.message, this.suppressed, this.localizedMessage, this.cause });
		}
	}
}
