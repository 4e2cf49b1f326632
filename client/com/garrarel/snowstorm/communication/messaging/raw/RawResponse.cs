using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.snowstorm.communication.messaging.raw
{
	/// <summary>
	/// Carries raw response bytes. Its exception field is still set on user errors.
	/// </summary>
	public class RawResponse : AbstractResponse
	{
		public byte[] data;

		public RawResponse(byte[] data)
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
			return "[" + "RawResponse" + " " + "byte[" + data.Length.ToString() + "]" + "]";
		}
	}
}
