/*
 * Inbound server notification for a provider's procedure, carrying a result. The explicit
 * IRemoteProcedure members expose its public fields to the router, report no exception and name
 * NotificationAttribute as attribute type, so CompositeKey matches it to [Notification] methods.
 */
using System;
using com.garrarel.snowstorm.communication.messaging.amf;
using com.garrarel.snowstorm.communication.messaging.exceptions;
using com.garrarel.snowstorm.rpc.attributes;

namespace com.garrarel.snowstorm.rpc.messaging
{
	public class RemoteProcedureNotification : AbstractNotification, IRemoteProcedure
	{
		public string procedureName;
		public string providerCName;
		public RemoteProcedureResult result;

		public RemoteProcedureNotification()
		{
		}

	    public override string ToString()
	    {
	        return string.Format("{0} [providerCName='{1}' procedureName='{2}' result={3}]", GetType().Name, providerCName, procedureName, result);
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
            get { return result; }
        }

		/// <summary>
		/// Always null, so CompositeKey never takes the exception branch for a notification.
		/// </summary>
		AppException IRemoteProcedure.Exception
		{
			get { return null; }
		}

		Type IRemoteProcedure.RPCAttributeType
		{
			get { return typeof(NotificationAttribute); }
		}
	}
}
