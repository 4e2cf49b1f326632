using com.garrarel.snowstorm.communication.messaging.exceptions;

namespace com.garrarel.snowstorm.communication.messaging.amf
{
	/// <summary>
	/// Base abstract class for all responses in the framework.
	/// A response is an expected received message, after a previous <see cref="AbstractRequest"/> was sent
	/// to the remote end and successfully (or not) processed.
	/// </summary>
	/// 
	/// <seealso cref="AbstractRequest"/> for further information about sent message type
	public abstract class AbstractResponse
	{
		/// <summary>
		/// Set only when a request failed with a user exception. IsValid reports whether it is
		/// null.
		/// </summary>
		public UserException exception;
		
		public bool IsValid()
		{
			return exception == null;
		}
		
		public abstract override string ToString();
	}
}
