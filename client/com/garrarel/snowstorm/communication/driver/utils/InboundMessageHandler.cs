using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using com.garrarel.snowstorm.communication.messaging.amf;
using com.garrarel.snowstorm.communication.messaging.exceptions;
using com.garrarel.snowstorm.communication.processable;
using com.garrarel.snowstorm.communication.task;
using allalor.common.log;
using allalor.common.typeregistry;

namespace com.garrarel.snowstorm.communication.driver.utils
{
	/// <summary>
	/// Base class to transform an incoming object into the expected local call.
	/// The most common method is <see cref="OnServerResponse"/>, used to dispatch a given response message (no matter the content type) to the correct task.
	/// Other methods dispatch notifications to registered locations (see <see cref="AddNotificationListener{T}"/>).
	/// Any type, that doesn't fit in any of the previously defined cases, will be dispatched to <see cref="OnUnknownMessageType"/>.
	/// </summary>
	internal class InboundMessageHandler : IDisposable
	{
		/// <summary>
		/// Equality is by method and target, so adding the same delegate twice registers it once. A
		/// null target would throw in GetHashCode, which is why AddNotificationListener refuses
		/// one.
		/// </summary>
		private class MessageListenerInfo
		{
			public MethodInfo method;
			public object target;

			public override int GetHashCode()
			{
				return this.method.GetHashCode() ^ this.target.GetHashCode();
			}

			public override bool Equals(object obj)
			{
				MessageListenerInfo other = obj as MessageListenerInfo;
				if (other == null)
				{
					return base.Equals(obj);
				}
				if (other.method != this.method)
					return false;
				if (other.target != this.target)
					return false;

				return true;
			}
		}

		private HashSet<IGlobalExceptionListener> exceptionListeners = new HashSet<IGlobalExceptionListener>();
		private Dictionary<Type, HashSet<MessageListenerInfo>> notificationsListeners = new Dictionary<Type, HashSet<MessageListenerInfo>>();

		public InboundMessageHandler()
		{
		}

		public void Dispose()
		{
			this.notificationsListeners.Clear();
			// After Dispose, any method that reads notificationsListeners throws a
			// NullReferenceException.
			this.notificationsListeners = null;
		}

		/// <summary>
		/// Event triggered when the communication driver has received a message and needs the inbound part to handle it accordingly.
		/// </summary>
		/// <param name="toProcess">Received message to handle</param>
		public void HandleInboundMessage(ProcessedInboundMessage toProcess)
		{
			int seqId = toProcess.SequenceId;
			object message = toProcess.ReceivedData;
			
			// Checked in this order: a response, then a notification, then an AppException.
			// Anything else is logged as unknown.
			if (message is AbstractResponse)
			{
				OnServerResponse(seqId, (AbstractResponse)message);
			}
			else if (message is AbstractNotification)
			{
				OnServerNotification((AbstractNotification)message);
			}
			else if (message is AppException)
			{
				HandleException(seqId, (AppException)message);
			}
			else
			{
				OnUnknownMessageType(message);
			}
		}

#region exception handling

		protected virtual void HandleException(int sequenceId, AppException exception)
		{
			// An exception for an unknown sequence id is only logged; no task or listener hears
			// about it.
			if (RequestTaskCache.HasRequestCached(sequenceId))
			{
				if (exception is UserException)
				{
					this.HandleUserException(sequenceId, (UserException)exception);
				}
				else if (exception is ClientException || exception is ServerException)
				{
					this.HandleClientOrServerException(sequenceId, exception);
				}
				else
				{
					Log.Fatal("Received exception of unhandled type '{0}' for request #{1}", exception.GetType(), sequenceId);
				}
			}
			else
			{
				Log.Error("Received exception for request #{0}, but no pending tasks were associated with the request id.,\r\n\tException : {1}", sequenceId, exception);
			}
		}
		
		/// <summary>
		/// A user exception reaches the task as a normal response whose exception field is set. The
		/// task is kept alive until the global listeners have seen it and is disposed only
		/// afterwards.
		/// </summary>
		protected virtual void HandleUserException(int sequenceId, UserException exception)
		{
			RequestTask task = RequestTaskCache.GetTask(sequenceId);
			AbstractResponse emptyResponse = BuildEmptyResponseForRequest(task.Request);
			emptyResponse.exception = exception;
			OnServerResponse(sequenceId, emptyResponse, false);

			foreach (IGlobalExceptionListener listener in this.exceptionListeners)
			{
				listener.OnUserException(exception, task);
			}
			
			task.Dispose();
		}
		
		protected virtual void HandleClientOrServerException(int sequenceId, AppException exception)
		{
			RequestTask task = RequestTaskCache.GetTask(sequenceId);
			if (task != null)
			{
				if (exception is ServerException)
				{
					ServerException serverException = (ServerException) exception;
					task.OnServerException(serverException);

					foreach (IGlobalExceptionListener listener in this.exceptionListeners)
					{
						listener.OnServerException(serverException, task);
					}
				}
				else if (exception is ClientException)
				{
					ClientException clientException = (ClientException) exception;
					task.OnClientException(clientException);

					foreach (IGlobalExceptionListener listener in this.exceptionListeners)
					{
						listener.OnClientException(clientException, task);
					}
				}

				task.Dispose();
			}
		}
		
#endregion        

		private static AbstractResponse BuildEmptyResponseForRequest(AbstractRequest request)
		{
			var registeredClassName = TypeRegistry.GetRegisteredClassName(request.GetType());
			// Derives the response name from the request name, e.g. "LoginRequest" becomes
			// "LoginResponse". The matching type has to be registered and needs a parameterless
			// constructor, which may be non-public.
			var emptyResponseClassName = Regex.Replace(registeredClassName, "Request$", "Response");
			
			var emptyResponseType = TypeRegistry.GetTypeFromClassName(emptyResponseClassName);
			return (AbstractResponse) Activator.CreateInstance(emptyResponseType, true);
		}

		protected virtual void OnUnknownMessageType(object message)
		{
			Log.Error("Received message of unhandled type '{0}' ('{1}').", new object[] { message.GetType().FullName, message });
		}

		protected virtual void OnServerNotification(AbstractNotification notification)
		{
			var key = notification.GetType();
			// Looks up the exact runtime type only, so a listener added for a base notification
			// type does not receive subclasses.
			if (this.notificationsListeners.ContainsKey(key))
			{
				HashSet<MessageListenerInfo> hashSet = this.notificationsListeners[key];
				object[] parameters = new object[]{ notification };
				// A copy, so a listener may add or remove listeners while it handles the notification.
				foreach(MessageListenerInfo info in new List<MessageListenerInfo>(hashSet))
				{
					info.method.Invoke(info.target, parameters);
				}
			}
			else
			{
				OnUnknownMessageType(notification);
			}
		}

		protected virtual void OnServerResponse(int sequenceId, AbstractResponse response, bool disposeTask = true)
		{
			RequestTask task = RequestTaskCache.GetTask(sequenceId);
			if (task != null)
			{
				task.OnRequestDone(response);
				if (disposeTask)
				{
					task.Dispose();
				}
			}
			else
			{
				Log.Error("Received response '{0}' from server with sequenceId '{1}', but no associated requestTask was found.", response, sequenceId);
			}
		}

		/// <summary>
		/// Registers provided listener as a callback for notifications managed by <see cref="OnServerNotification"/>.
		/// 
		/// <para>The method's target must be an object method, since it needs an instance for the invokation process.</para><seealso cref="RemoveNotificationListener{T}"/> for more details about specific argument values.
		/// </summary>
		/// 
		/// <exception cref="ArgumentException">if the delegate target is <see langword="null"/> (see <see cref="Delegate.Target"/>) or the result of <see cref="Delegate.Method"/> is null (ie: static method).</exception>
		/// 
		/// <typeparam name="T">Generic type to filter which notification should be dispatched to this listener. Must inherit from <see cref="AbstractNotification"/>.</typeparam>
		/// <param name="listener">Delegate to invoke (method + target) when a notification implementing T, is dispatched.</param>
		public virtual void AddNotificationListener<T> (Action<T> listener) where T : AbstractNotification
		{
			if (listener.Method == null || listener.Target == null)
			{
				throw new ArgumentException("Listener needs to be set to an object's method (ie: not a static method)", "listener");
			}

			var type = typeof(T);
			HashSet<MessageListenerInfo> hashSet;
			if (!this.notificationsListeners.ContainsKey(type))
			{
				hashSet = new HashSet<MessageListenerInfo>();
				this.notificationsListeners.Add(type, hashSet);
			}
			else
			{
				hashSet = this.notificationsListeners[type];
			}

			var info = new MessageListenerInfo();
			info.method = listener.Method;
			info.target = listener.Target;
			hashSet.Add(info);
		}

		/// <summary>
		/// Removes the provided callback previously set in <see cref="AddNotificationListener{T}"/> for a notification type.
		/// If the notification type wasn't used, callback isn't registered, or isn't associated with an existing notification type, this method will silently exit.
		/// </summary>
		/// <typeparam name="T">Notification type, to which the callback is associated to. Must inherit from <see cref="AbstractNotification"/></typeparam>
		/// <param name="listener">Delegate to invoke (method + target) when a notification implementing T, is dispatched.</param>
		public virtual void RemoveNotificationListener<T>(Action<T> listener) where T : AbstractNotification
		{
			var type = typeof(T);
			if (this.notificationsListeners.ContainsKey(type))
			{
				HashSet<MessageListenerInfo> hashSet = this.notificationsListeners[type];
				
				var methodToFind = listener.Method;
				var targetToFind = listener.Target;
				// Equals is called on the stored target, so a delegate with a null target finds no
				// match and nothing is removed.
				hashSet.RemoveWhere(info => info.target.Equals(targetToFind) && info.method.Equals(methodToFind));
			}
		}

		public void AddGlobalExceptionListener(IGlobalExceptionListener listener)
		{
			if (listener == null) throw new ArgumentNullException(nameof(listener));
			
			exceptionListeners.Add(listener);
		}

		public void RemoveGlobalExceptionListener(IGlobalExceptionListener listener)
		{
			if (listener == null) throw new ArgumentNullException(nameof(listener));
			
			exceptionListeners.Remove(listener);
		}
	}
}
