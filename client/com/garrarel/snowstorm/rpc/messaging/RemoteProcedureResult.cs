/*
 * Payload of responses and notifications: a developer message and a value list whose items become
 * the arguments of the routed handler method.
 */
using System.Collections.Generic;

namespace com.garrarel.snowstorm.rpc.messaging
{
	public class RemoteProcedureResult
	{
		public string developerMessage;
		public List<object> value;

		public RemoteProcedureResult()
		{
		}

        public override string ToString()
        {
            return string.Format("{0} [developerMessage={1}, value={2}]", GetType().Name, developerMessage, value != null ? value.ToStringElement() : "null");
        }
	}
}
