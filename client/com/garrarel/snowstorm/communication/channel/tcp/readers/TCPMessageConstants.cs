/*
 * The carriage return and newline characters as byte constants.
 */
namespace com.garrarel.snowstorm.communication.channel.tcp.readers
{
	public static class TCPMessageConstants
	{
		public const byte CARRIAGE_RETURN = (byte)'\r';
		public const byte NEWLINE = (byte)'\n';
	}
}
