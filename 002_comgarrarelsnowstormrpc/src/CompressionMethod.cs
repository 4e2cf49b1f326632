using System.Collections.Generic;

namespace com.garrarel.snowstorm.rpc
{
	/// <summary>
	/// Merges the parameters of a request waiting in the RPCRequestQueue with those of a new
	/// request for the same procedure, so one request goes instead of two; (queued, next) => next
	/// keeps only the latest.
	/// </summary>
	public delegate List<object> CompressionMethod(List<object> queuedParameters, List<object> newParameters);
}
