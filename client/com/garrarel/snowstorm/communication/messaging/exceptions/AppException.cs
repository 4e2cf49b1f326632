using System;
using allalor.common.typeregistry;

namespace com.garrarel.snowstorm.communication.messaging.exceptions
{
	/// <summary>
	/// The class <see cref="AppException"/> is the base class of all the exceptions raised by Snowstorm server-side code.
	/// </summary>
	[RemoteClass(alias = "com.garrarel.snowstorm.communication.exception.ApplicationException")]
	public abstract class AppException
	{
		public int httpStatusCode;
		public string localizedMessage;
		public string message;
		public string name;
		public string stackMessage;
		public bool suppressed;
		public string uniqueId;
	}
}
