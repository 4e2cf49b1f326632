using System;
using com.garrarel.snowstorm.communication.messaging.exceptions;

namespace com.garrarel.snowstorm.rpc.messaging
{
	/// <summary>
	/// Everything CompositeKey reads to find a route; a non-null Exception overrides
	/// RPCAttributeType.
	/// </summary>
	public interface IRemoteProcedure
	{
		string ProviderCName { get; }
		string ProcedureName { get; }
		RemoteProcedureResult Result { get; }
		AppException Exception { get; }

	    /// <summary>
	    /// Defines the sub-type of rpc attribute. Typically it will be one of <seealso cref="RemoteProcedureAttribute"/>, <seealso cref="NotificationAttribute"/>, <seealso cref="ResponseAttribute"/>.
	    /// </summary>
	    Type RPCAttributeType { get; }
	}
}
