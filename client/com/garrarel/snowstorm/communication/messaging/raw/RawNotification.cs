using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.snowstorm.communication.messaging.raw
{
	/// <summary>
	/// Wraps an undecoded payload; the constructor does not check data for null.
	/// </summary>
	public class RawNotification : AbstractNotification
	{
		public byte[] data;

		public RawNotification(byte[] data)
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
			return "[" + "RawNotification" + " " + "byte[" + data.Length.ToString() + "]" + "]";
		}
	}
}
