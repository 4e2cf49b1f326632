/*
 * Base of the routing attributes; its procedure name goes into each route's CompositeKey.
 */
using System;

namespace com.garrarel.snowstorm.rpc.attributes
{
	public abstract class RemoteProcedureAttribute : Attribute
	{
		public readonly string procedureName;

		public RemoteProcedureAttribute(string procedureName)
		{
			this.procedureName = procedureName;
		}
	}
}
