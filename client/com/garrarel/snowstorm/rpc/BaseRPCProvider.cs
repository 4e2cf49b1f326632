/*
 * Base class whose subclasses send remote procedure calls through the shared RPCManager, passing
 * themselves as the sending provider.
 */
using allalor.common.patterns;
using com.garrarel.snowstorm.rpc.request;
using com.garrarel.snowstorm.communication.task;
using com.garrarel.snowstorm.rpc.messaging;
using com.garrarel.snowstorm.rpc.utils;

namespace com.garrarel.snowstorm.rpc
{
	public abstract class BaseRPCProvider
	{
		protected BaseRPCProvider()
		{
			
		}

		protected RequestTask<RemoteProcedureRequest, RemoteProcedureResponse> RPC(RequestInfo requestInfo)
		{
			return Singleton<RPCManager>.Instance.SendRequest(this, requestInfo);
		}

		/// <summary>
		/// Binds a compression method to one procedure name of this provider on the manager's
		/// request queue.
		/// </summary>
		protected void AddRequestCompressionMethod(string procedureName, CompressionMethod method)
		{
			Singleton<RPCManager>.Instance.RPCRequestQueue.AddCompressionMethod(this, procedureName, method);
		}
	}
}
