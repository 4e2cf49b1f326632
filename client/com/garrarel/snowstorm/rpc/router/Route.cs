/*
 * Pairs a handler method with the provider instance it runs on. Invoke calls it reflectively,
 * treating null parameters as none, and wraps any exception thrown, including a
 * TargetInvocationException from the handler, in RemoteProcedureException.
 */
using System.Reflection;
using com.garrarel.snowstorm.rpc.exception;

namespace com.garrarel.snowstorm.rpc.router
{
	internal class Route
	{
		public readonly object scope;
		public readonly MethodInfo methodInfo;

        public Route(object scope, MethodInfo methodInfo)
        {
            this.scope = scope;
			this.methodInfo = methodInfo;
        }

		public void Invoke(object[] parameters)
		{
		    if (parameters == null)
		    {
                parameters = new object[0];
		    }

			try
			{
				methodInfo.Invoke(scope, parameters);
			}
			catch (System.Exception exception)
			{
				throw new RemoteProcedureException(exception);
			}
		}

        public override string ToString()
        {
            return string.Format("Route [{0}]", methodInfo.ToStringSignature(false));
        }
	}
}
