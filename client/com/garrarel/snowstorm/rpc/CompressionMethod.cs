using System.Collections.Generic;

namespace com.garrarel.snowstorm.rpc
{
	/// <summary>
	/// Merges a new request's parameters into those of the one waiting for the same procedure.
	/// </summary>
	public delegate List<object> CompressionMethod(List<object> queuedParameters, List<object> newParameters);
}
