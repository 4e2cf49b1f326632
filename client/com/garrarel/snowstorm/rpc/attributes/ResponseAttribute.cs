/*
 * Marks a method, at most once, as handler of responses to the named procedure.
 */
using System;

namespace com.garrarel.snowstorm.rpc.attributes
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple=false, Inherited=true)]
	public class ResponseAttribute : RemoteProcedureAttribute
	{	
		public ResponseAttribute(string procedureName) : base(procedureName)
		{
		}
	}
}
