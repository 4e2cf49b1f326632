namespace com.garrarel.snowstorm.communication.messaging.amf
{
	/// <summary>
	/// Base abstract class for all notifications in the framework.
	/// A notification is a message sent by the server without the indication that it was requested before. The notification can be related to a previous or the current state of the server.
	/// </summary>
	/// 
	/// <seealso cref="AbstractRequest"/>/<seealso cref="AbstractResponse"/> for further information about sent messages
	public abstract class AbstractNotification
	{
		/// <summary>
		/// Every notification must supply its own ToString; the log calls in the message handler
		/// print it.
		/// </summary>
		public abstract override string ToString();
	}
}
