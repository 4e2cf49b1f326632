/*
 * Turns a provider's procedure call into a RemoteProcedureRequest task and brings its outcome back
 * through RPCRouter. SendRequest either sends the task, queues it in RPCRequestQueue or fails it
 * at once, and OnChannelConnected flushes the queue. Failed responses and client or server
 * exceptions all go to RouteException, which wraps them in a FakeExceptionResponse for the router.
 * SetChannel must be called before SendRequest, since Driver and Channel are null until then.
 */
using System.Collections.Generic;
using allalor.common.typeregistry;
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.driver;
using com.garrarel.snowstorm.communication.messaging.exceptions;
using com.garrarel.snowstorm.communication.task;
using com.garrarel.snowstorm.rpc.exception;
using com.garrarel.snowstorm.rpc.messaging;
using com.garrarel.snowstorm.rpc.request;
using com.garrarel.snowstorm.rpc.router;

namespace com.garrarel.snowstorm.rpc
{
	/// <summary>
	/// Reached through Singleton&lt;RPCManager&gt;: providers register with Router, SetChannel gives
	/// the channel whose driver sends the requests.
	/// </summary>
	public class RPCManager
	{
		public RPCManager()
		{
			RpcAssembly.Initialize();

			Router = new RPCRouter();
			RPCRequestQueue = new RPCRequestQueue();
		}

		public RPCRouter Router { get; private set; }

		public RPCRequestQueue RPCRequestQueue { get; private set; }

		public CommunicationDriverBase Driver { get; private set; }

		public AbstractChannel Channel { get; private set; }

		public void SetChannel(AbstractChannel channel)
		{
			// Unhooks the previous channel and driver first, so that after a switch the old ones
			// no longer call OnChannelConnected or OnNotification.
			if (Channel != null)
			{
				Channel.OnConnected -= OnChannelConnected;
				Driver.RemoveNotificationListener<RemoteProcedureNotification>(OnNotification);
			}

			Channel = channel;
			Driver = channel.Driver;

			Channel.OnConnected += OnChannelConnected;
			Driver.AddNotificationListener<RemoteProcedureNotification>(OnNotification);
		}

		/// <summary>
		/// Offline, an OfflineAllowed request waits in RPCRequestQueue, and an OnlineOnly one
		/// reaches the provider's [ExceptionHandler] with UnhandledOfflineRequestException at once.
		/// </summary>
		public RequestTask<RemoteProcedureRequest, RemoteProcedureResponse> SendRequest(BaseRPCProvider sender, RequestInfo requestInfo)
		{
			var request = new RemoteProcedureRequest
			{
				providerCName = TypeRegistry.GetRegisteredClassName(sender.GetType()),
				procedureName = requestInfo.ProcedureName,
				parameters = new List<object>(requestInfo.ServerParameters ?? new object[0])
			};

			// CreateTask only builds the task; Driver.Send later puts it in RequestTaskCache and
			// passes it to the channel.
			var task = Driver.CreateTask<RemoteProcedureRequest, RemoteProcedureResponse>(request, Channel);
			task.AddResponseHandler(response => OnResponse(task, response));
			task.AddClientExceptionHandler(exception => RouteException(task, exception));
			task.AddServerExceptionHandler(exception => RouteException(task, exception));

			if (Channel.Connected)
			{
				// The queued requests go out before this one, so requests leave in the order they
				// were called.
				RPCRequestQueue.Flush(Driver.Send);
				Driver.Send(task);
				return task;
			}

			if (requestInfo.QueueOfflineRequest)
			{
				return RPCRequestQueue.Enqueue(task);
			}

			// Nothing is sent: the router gets the exception now, and the task is returned unsent.
			RouteException(task, new UnhandledOfflineRequestException(request));
			return task;
		}

		private void OnChannelConnected(AbstractChannel channel)
		{
			RPCRequestQueue.Flush(Driver.Send);
		}

		private void OnResponse(RequestTask<RemoteProcedureRequest, RemoteProcedureResponse> task, RemoteProcedureResponse response)
		{
			// A response that carries an exception takes the same path as client and server
			// exceptions.
			if (response.exception != null)
			{
				RouteException(task, response.exception);
			}
			else
			{
				Router.RouteResponse(response, task);
			}
		}

		private void RouteException(RequestTask<RemoteProcedureRequest, RemoteProcedureResponse> task, AppException exception)
		{
			Router.RouteException(new FakeExceptionResponse(task.Request.providerCName, task.Request.procedureName, exception), task);
		}

		private void OnNotification(RemoteProcedureNotification notification)
		{
			Router.RouteNotification(notification);
		}
	}
}
