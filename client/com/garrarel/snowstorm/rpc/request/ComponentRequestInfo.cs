/*
 * RequestInfo that also carries an arbitrary component object; subclasses still decide whether
 * offline requests are queued.
 */
namespace com.garrarel.snowstorm.rpc.request
{
	public abstract class ComponentRequestInfo : RequestInfo
	{
		protected ComponentRequestInfo(object component, string procedureName, object[] serverParams) : base(procedureName, serverParams)
		{
			Component = component;
		}

		private object _component;
		public object Component
		{
			get { return _component; }
			private set { _component = value; }
		}
	}
}
