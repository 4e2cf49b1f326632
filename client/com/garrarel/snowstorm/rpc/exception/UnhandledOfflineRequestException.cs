/*
 * Client exception for a request made while no server connection exists; it keeps the request and
 * fills message, name and an HTTP 503 status from it.
 */
using com.garrarel.snowstorm.communication.messaging.exceptions;
using com.garrarel.snowstorm.rpc.messaging;

namespace com.garrarel.snowstorm.rpc.exception
{
	public class UnhandledOfflineRequestException : ClientException
	{
		protected const string MessageTemplate = "Attempted to call '{0}.{1}' remote procedure while not connected to a remote server.";

        public readonly RemoteProcedureRequest Request;

		public UnhandledOfflineRequestException(RemoteProcedureRequest request)
		{
            Request = request;
            message = string.Format(MessageTemplate, request.providerCName, request.procedureName);
			name = GetType().FullName;
			httpStatusCode = 503;
        }
	}
}
