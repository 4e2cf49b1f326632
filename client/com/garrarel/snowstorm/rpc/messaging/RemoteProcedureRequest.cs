/*
 * Outbound remote procedure call message naming the provider class, the procedure and its
 * arguments. Through the explicit IRemoteProcedure members it exposes those names while reporting
 * null result, exception and attribute type; UnhandledOfflineRequestException reads the same two
 * names for its message.
 */
using System;
using System.Collections.Generic;
using com.garrarel.snowstorm.communication.messaging.amf;
using com.garrarel.snowstorm.communication.messaging.exceptions;

namespace com.garrarel.snowstorm.rpc.messaging
{
	public class RemoteProcedureRequest : AbstractRequest, IRemoteProcedure
	{
		/// <summary>
		/// Arguments for the remote procedure, in call order; ToString prints them element by
		/// element.
		/// </summary>
		public List<object> parameters;
        public string procedureName;
        public string providerCName;

		public RemoteProcedureRequest()
		{
		}

	    public override string ToString()
	    {
	        return string.Format("{0} [providerCName='{1}' procedureName='{2}' parameters={3}]", GetType().Name, providerCName, procedureName, parameters.ToStringElement());
	    }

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
            get { return null; }
        }

		AppException IRemoteProcedure.Exception
		{
			get { return null; }
		}

		Type IRemoteProcedure.RPCAttributeType
		{
			get { return null; }
		}
	}
}
