/*
 * Exception for RPC routing failures; the format constructors run string.Format on their
 * arguments, and RPCRouter and Route throw it for missing routes and handler errors.
 */
using System;

namespace com.garrarel.snowstorm.rpc.exception
{
	public class RemoteProcedureException : ApplicationException
	{
		public RemoteProcedureException()
		{
		}

		public RemoteProcedureException(Exception innerException) : base(string.Empty, innerException)
		{
		}

	    public RemoteProcedureException(string format, params object[] args) : base(string.Format(format, args))
		{
		}

		public RemoteProcedureException(string format, Exception innerException, params object[] args) : base(string.Format(format, args), innerException)
		{
		}
	}
}
