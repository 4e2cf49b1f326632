using System;
using System.Collections.Generic;
using System.Diagnostics;
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.driver.configuration;
using com.garrarel.snowstorm.communication.driver.utils;
using com.garrarel.snowstorm.communication.frame;
using com.garrarel.snowstorm.communication.messaging.amf;
using com.garrarel.snowstorm.communication.messaging.driver;
using com.garrarel.snowstorm.communication.processable;
using com.garrarel.snowstorm.communication.session;
using com.garrarel.snowstorm.communication.task;
using com.garrarel.snowstorm.communication.utils;

namespace com.garrarel.snowstorm.communication.driver
{
	/// <summary>
	/// Holds the session and hands requests to channels and inbound messages to the
	/// InboundMessageHandler, on the thread that calls Update().
	/// </summary>
	public abstract class CommunicationDriverBase
	{
		private readonly Queue<Action> updateLoopQueue = new Queue<Action>();
		private readonly InboundMessageHandler inboundMessageHandler = new InboundMessageHandler();

		protected CommunicationDriverBase(UpdateLoopDriverConfiguration configuration)
		{
		}

		/// <summary>
		/// Set by the HTTP handshake; sent again on the next one to keep the session.
		/// </summary>
		public Session Session { get; internal set; }

		/// <summary>
		/// Runs the action at the start of the next Update(), on the thread that calls it.
		/// </summary>
		public void QueueToUpdateLoop(Action action)
		{
			lock (updateLoopQueue)
			{
				updateLoopQueue.Enqueue(action);
			}
		}

		public void Update()
		{
			Action[] actions;
			lock (updateLoopQueue)
			{
				actions = updateLoopQueue.ToArray();
				updateLoopQueue.Clear();
			}

			foreach (var action in actions)
			{
				action();
			}

			UpdateImpl();
		}

		protected abstract void UpdateImpl();

		public RequestTask<TRequest, TResponse> SendRequest<TRequest, TResponse>(TRequest request, AbstractChannel channel)
			where TRequest : AbstractRequest
			where TResponse : AbstractResponse
		{
			var task = CreateTask<TRequest, TResponse>(request, channel);
			Send(task);
			return task;
		}

		internal RequestTask<TRequest, TResponse> CreateTask<TRequest, TResponse>(TRequest request, AbstractChannel channel)
			where TRequest : AbstractRequest
			where TResponse : AbstractResponse
		{
			return new RequestTask<TRequest, TResponse>(request, SequenceId.GetNextId(), new StackTrace(1, true), channel);
		}

		/// <summary>
		/// A task is cached only once sent.
		/// </summary>
		internal void Send(RequestTask task)
		{
			RequestTaskCache.Put(task);
			OnMessageReadyToBeSent(new ProcessableOutboundMessage(task.SequenceId, task.Request, EMessageTypes.ApplicationMessage), task.Channel);
		}

		/// <summary>
		/// A driver message has no task and expects no response.
		/// </summary>
		internal void Send(DriverMessage message, AbstractChannel channel)
		{
			OnMessageReadyToBeSent(new ProcessableOutboundMessage(SequenceId.NO_RESPONSE_ID, message, EMessageTypes.DriverMessage), channel);
		}

		protected void SendMessageToChannel(ProcessableOutboundMessage message, AbstractChannel channel)
		{
			channel.SendMessage(message);
		}

		protected void HandleInboundMessage(ProcessedInboundMessage message)
		{
			inboundMessageHandler.HandleInboundMessage(message);
		}

		internal void MessageReceived(ProcessedInboundMessage message)
		{
			OnGameMessageReceived(message);
		}

		protected abstract void OnMessageReadyToBeSent(ProcessableOutboundMessage message, AbstractChannel channel);

		protected abstract void OnGameMessageReceived(ProcessedInboundMessage message);

		public void AddNotificationListener<T>(Action<T> listener) where T : AbstractNotification
		{
			inboundMessageHandler.AddNotificationListener(listener);
		}

		public void RemoveNotificationListener<T>(Action<T> listener) where T : AbstractNotification
		{
			inboundMessageHandler.RemoveNotificationListener(listener);
		}

		public void AddGlobalExceptionListener(IGlobalExceptionListener listener)
		{
			inboundMessageHandler.AddGlobalExceptionListener(listener);
		}
	}
}
