/*
 * Component request that asks to be queued while offline; built by
 * RequestInfo.ComponentOfflineAllowed.
 */
namespace com.garrarel.snowstorm.rpc.request
{
	internal class OfflineComponentRequestInfo : ComponentRequestInfo
	{
		public OfflineComponentRequestInfo(object component, string procedureName, object[] serverParams) : base(component, procedureName, serverParams)
		{
		}

		public override bool QueueOfflineRequest
		{
			get { return true; }
		}
	}
}
