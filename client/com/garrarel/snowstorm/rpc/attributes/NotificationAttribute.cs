/*
 * Marks a method, at most once, as receiver of notifications for the named remote procedure.
 */
using System;

namespace com.garrarel.snowstorm.rpc.attributes
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple=false, Inherited=true)]
	public class NotificationAttribute : RemoteProcedureAttribute
	{
		public NotificationAttribute(string procedureName) : base(procedureName)
		{
		}
	}
}
