/*
 * Component request that is not queued while offline; built by RequestInfo.ComponentOnlineOnly.
 */
namespace com.garrarel.snowstorm.rpc.request
{
	internal class OnlineComponentRequestInfo : ComponentRequestInfo
	{
		public OnlineComponentRequestInfo(object component, string procedureName, object[] serverParams) : base(component, procedureName, serverParams)
		{
		}

		public override bool QueueOfflineRequest
		{
			get { return false; }
		}
	}
}
