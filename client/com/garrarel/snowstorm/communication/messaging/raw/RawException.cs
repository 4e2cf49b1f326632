namespace com.garrarel.snowstorm.communication.messaging.raw
{
	/// <summary>
	/// Derives from AbstractNotification, so the message handler dispatches it as a notification,
	/// not through the exception path.
	/// </summary>
	public class RawException : com.garrarel.snowstorm.communication.messaging.amf.AbstractNotification
	{
		public byte[] data;

		public RawException(byte[] data)
		{
			this.data = data;
		}

		/**
		 *  Returns a string representation of this object.
		 *
		 *  @return A string that represents this object.
		 */
		override public string ToString()
		{
			// Throws if data is null.
			return "[" + "RawException" + " " + "byte[" + data.Length.ToString() + "]" + "]";
		}
	}
}
