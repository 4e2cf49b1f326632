/*
 * Plain request that is not queued while offline; built by RequestInfo.OnlineOnly.
 */
namespace com.garrarel.snowstorm.rpc.request
{
	internal class OnlineRequestInfo : RequestInfo
	{
		internal OnlineRequestInfo(string procedureName, object[] serverParams) : base(procedureName, serverParams)
		{
			
		}

		public override bool QueueOfflineRequest
		{
			get { return false; }
		}

		
	}
}
