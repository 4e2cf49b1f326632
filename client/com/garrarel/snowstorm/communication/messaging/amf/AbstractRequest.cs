namespace com.garrarel.snowstorm.communication.messaging.amf
{
	/// <summary>
	/// Base abstract class for all requests in the framework.
	/// A request is a sent message to which the server will process and return an <see cref="AbstractResponse"/> instance
	/// matching the specified <see cref="AbstractRequest"/> instance in the remote end.
	/// </summary>
	/// 
	/// <seealso cref="AbstractResponse"/> for further information about received response type
	public abstract class AbstractRequest
	{
		public abstract override string ToString();
		
		/// <summary>
		/// Defaults to true. Subclasses override it to reject malformed requests.
		/// </summary>
		public virtual bool IsValid()
		{
			return true;
		}
	}
}
