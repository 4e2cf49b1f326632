/*
 * Locally built IRemoteProcedure holding only a provider name, procedure name and AppException.
 * Its Result and RPCAttributeType stay null, so routing depends on the exception: a CompositeKey
 * made from it targets the [ExceptionHandler] route for that exception's type.
 */
using System;
using com.garrarel.snowstorm.communication.messaging.exceptions;
using com.garrarel.snowstorm.rpc.attributes;


namespace com.garrarel.snowstorm.rpc.messaging
{
	public class FakeExceptionResponse : IRemoteProcedure
	{
		public FakeExceptionResponse(string providerCName, string procedureName, AppException exception)
		{
			ProviderCName = providerCName;
			ProcedureName = procedureName;
			Exception = exception;
		}

		private string _providerCName;
		public string ProviderCName
		{
			get { return _providerCName; }
			private set { _providerCName = value; }
		}

		private string _procedureName;
		public string ProcedureName
		{
			get { return _procedureName; }
			private set { _procedureName = value; }
		}

		/// <summary>
		/// Nothing in the class sets Result, so it stays null; the exception path passes the
		/// exception as the handler argument instead.
		/// </summary>
		private RemoteProcedureResult _result;
		public RemoteProcedureResult Result
		{
			get { return _result; }
			private set { _result = value; }
		}

		private AppException _exception;
		public AppException Exception
		{
			get { return _exception; }
			private set { _exception = value; }
		}

	    private Type _RPCAttributeType;
	    public Type RPCAttributeType
	    {
	        get { return _RPCAttributeType; }
            private set { _RPCAttributeType = value; }
	    }
	}
}
