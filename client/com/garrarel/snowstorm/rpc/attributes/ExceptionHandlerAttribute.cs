/*
 * Marks a method as exception handler for a named procedure; it may be repeated, and RPCRouter
 * keys each use by exception type.
 */
using System;
using com.garrarel.snowstorm.communication.messaging.exceptions;

namespace com.garrarel.snowstorm.rpc.attributes
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple=true, Inherited=true)]
	public class ExceptionHandlerAttribute : RemoteProcedureAttribute
	{
		public ExceptionHandlerAttribute(string procedureName) : base(procedureName)
		{
		}
	}
}
