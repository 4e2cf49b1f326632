using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.snowstorm.communication.messaging.raw
{
	/// <summary>
	/// Sends raw bytes as a request; the constructor does not check data for null.
	/// </summary>
	public class RawRequest : AbstractRequest
	{
		public byte[] data;

		public RawRequest(byte[] data)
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
			return "[" + "RawRequest" + " " + "byte[" + data.Length.ToString() + "]" + "]";
		}
	}
}
