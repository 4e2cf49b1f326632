/*
 * Plain request that asks to be queued while offline; built by RequestInfo.OfflineAllowed.
 */
namespace com.garrarel.snowstorm.rpc.request
{
	internal sealed class OfflineRequestInfo : RequestInfo
	{
		internal OfflineRequestInfo(string procedureName, object[] serverParams) : base(procedureName, serverParams)
		{
		}

		public override bool QueueOfflineRequest
		{
			get { return true; }
		}
	}
}
