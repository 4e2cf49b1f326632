/*
 * Server reply to a remote procedure call, holding a result and, from AbstractResponse, an
 * exception field. RPCRouter.RouteResponse sends it to the exception path when that field is set
 * and to the [Response] route otherwise; the explicit IRemoteProcedure members expose the fields
 * and name ResponseAttribute.
 */
using System;
using System.Text;
using com.garrarel.snowstorm.communication.messaging.amf;
using com.garrarel.snowstorm.communication.messaging.exceptions;
using com.garrarel.snowstorm.rpc.attributes;

namespace com.garrarel.snowstorm.rpc.messaging
{
	public class RemoteProcedureResponse : AbstractResponse, IRemoteProcedure
	{
        public string procedureName;
        public string providerCName;
		public RemoteProcedureResult result;

		public RemoteProcedureResponse()
		{
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			// A null result or exception prints as "null"; for an exception only its message is
			// shown.
			stringBuilder.AppendFormat("{0} [providerCName='{1}', procedureName='{2}', result={3}, exception={4}]", GetType().Name, providerCName, procedureName, (result != null)? result.ToString() : "null", (exception != null)? exception.message : "null");
			return stringBuilder.ToString();
		}

		#region IRemoteProcedure Implementation

	    string IRemoteProcedure.ProviderCName
		{
			get { return providerCName; }
		}

		string IRemoteProcedure.ProcedureName
		{
			get { return procedureName; }
		}

		RemoteProcedureResult IRemoteProcedure.Result
		{
			get { return result; }
		}

		AppException IRemoteProcedure.Exception
		{
			get { return exception; }
		}

		Type IRemoteProcedure.RPCAttributeType
		{
			get { return typeof(ResponseAttribute); }
		}

		#endregion
	}
}
