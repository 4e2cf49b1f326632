/*
 * Describes one outgoing call: procedure name, server parameters and whether it may be queued
 * while offline. The four static factories pick the internal subclass that fixes
 * QueueOfflineRequest, so callers outside this assembly get those subclasses only through them;
 * BaseRPCProvider.RPC passes the result on to RPCManager.
 */
namespace com.garrarel.snowstorm.rpc.request
{
	public abstract class RequestInfo
	{
		protected RequestInfo(string procedureName, object[] serverParams)
		{
			ProcedureName = procedureName;
			ServerParameters = serverParams;
		}

		public static RequestInfo OnlineOnly(string procedureName, params object[] serverParams)
		{
			return new OnlineRequestInfo(procedureName, serverParams);
		}

		public static RequestInfo OfflineAllowed(string procedureName, params object[] serverParams)
		{
			return new OfflineRequestInfo(procedureName, serverParams);
		}

		/// <summary>
		/// The type parameter only types the argument; the component is stored as object.
		/// </summary>
		public static ComponentRequestInfo ComponentOnlineOnly<T>(T component, string procedureName, params object[] serverParams)
		{
			return new OnlineComponentRequestInfo(component, procedureName, serverParams);
		}

		public static ComponentRequestInfo ComponentOfflineAllowed<T>(T component, string procedureName, params object[] serverParams)
		{
			return new OfflineComponentRequestInfo(component, procedureName, serverParams);
		}

		private string _procedureName;
		public string ProcedureName
		{
			get { return _procedureName; }
			private set { _procedureName = value; }
		}

		private object[] _serverParameters;
		public object[] ServerParameters
		{
			get { return _serverParameters; }
			private set { _serverParameters = value; }
		}

		/// <summary>
		/// True for the OfflineAllowed variants, false for the OnlineOnly ones.
		/// </summary>
		public abstract bool QueueOfflineRequest
		{
			get;
		}

		
	}
}
