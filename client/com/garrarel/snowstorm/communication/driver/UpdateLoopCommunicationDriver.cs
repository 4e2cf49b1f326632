using System;
using System.Collections.Generic;
using System.Diagnostics;
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.driver.configuration;
using com.garrarel.snowstorm.communication.messaging.amf;
using com.garrarel.snowstorm.communication.messaging.exceptions;
using com.garrarel.snowstorm.communication.processable;
using allalor.common.log;
using allalor.common.typeregistry;

namespace com.garrarel.snowstorm.communication.driver
{
	/// <summary>
	/// Polling update loop
	/// </summary>
	public class UpdateLoopCommunicationDriver : CommunicationDriverBase
	{
		/// <summary>
		/// Set once through the constructor; its MaximumUpdateLoopTime bounds how long one
		/// UpdateImpl call may spend sending and dispatching.
		/// </summary>
		private UpdateLoopDriverConfiguration _configuration;
		
		/// <summary>
		/// Filled by OnGameMessageReceived and drained by DispatchPendingResponsesAndNotifications;
		/// every access takes a lock on the list itself.
		/// </summary>
		protected readonly List<ProcessedInboundMessage> PendingInbox = new List<ProcessedInboundMessage>();

		/// <summary>
		/// Filled by OnMessageReadyToBeSent and drained by SendPendingRequests; every access takes
		/// a lock on the list itself.
		/// </summary>
		protected readonly List<OutboundQueuedItem> PendingOutbox = new List<OutboundQueuedItem>();
		
		/// <summary>
		/// This set and the three below only hold state for the pass in progress and are cleared in
		/// the finally block before the lock is released.
		/// </summary>
		private readonly HashSet<AbstractChannel> _failedChannels = new HashSet<AbstractChannel>();

		private readonly HashSet<Type> _ignoredExceptionTypes = new HashSet<Type>();

		private readonly HashSet<ProcessedInboundMessage> _processedInboundMessages = new HashSet<ProcessedInboundMessage>();

		private readonly HashSet<OutboundQueuedItem> _skippedCalls = new HashSet<OutboundQueuedItem>();

		private readonly HashSet<OutboundQueuedItem> _succeededCalls = new HashSet<OutboundQueuedItem>();

		private readonly Stopwatch _updateLoopElapsedTime = new Stopwatch();
		
		public UpdateLoopCommunicationDriver(UpdateLoopDriverConfiguration configuration) : base(configuration)
		{
			Configuration = configuration;
		}
		
		/// <summary>
		/// Being a struct, two items are equal in the sets when they hold the same channel and
		/// message references, so the same message queued twice on one channel counts as one entry.
		/// </summary>
		protected struct OutboundQueuedItem
		{
			public AbstractChannel Channel;
			public ProcessableOutboundMessage Message;
		}

		protected UpdateLoopDriverConfiguration Configuration
		{
			get => _configuration;
			private set => _configuration = value;
		}

		/// <summary>
		/// For the specified type (subclass of <see cref="Exception"/>, cannot be <see cref="Exception"/>) tell the driver
		/// to ignore this type of exception and that pending calls should be kept waiting.
		/// <para>
		/// This can be useful if your application has different channels, which can become ready or not at any moment, but
		/// you still want to use a multiplexing driver with different channels.
		/// </para>
		/// <para>
		/// <em>Example</em>:
		/// A common use case is using HTTP/AMF0-netstatus and TCP/AMF3 channels with a <see cref="UpdateLoopCommunicationDriver"/>.
		/// Both channels can timeout, deny calls with exceptions such as the IOException which is extended by NetStatusException and
		/// WebSocketException, meaning they can be ignored (and calls will be resent once the channel is ready) with this method.
		/// </para>
		/// </summary>
		/// <typeparam name="T">A subclass of Exception</typeparam>
		/// <returns><see langword="true"/> if the exception will be ignored from now on, <see langword="false"/> if it was already ignored.</returns>
		public bool IgnoreExceptionType<T>() where T : Exception
		{
			return IgnoreExceptionType(typeof(T));
		}

		/// <summary>
		/// Matching in SendPendingRequests uses the exact runtime type, so registering a base type
		/// does not cover its subclasses.
		/// </summary>
		public bool IgnoreExceptionType(Type type)
		{
			if (type == null) throw new ArgumentNullException(nameof(type));
			if (type == typeof(Exception)) throw new ArgumentException("Specified type needs to extend 'System.Exception', but cannot be 'System.Exception' directly.", nameof(type));
			if (!type.IsSubclassOf(typeof(Exception))) throw new ArgumentException("Specified type needs to extend 'System.Exception'.", nameof(type));

			return _ignoredExceptionTypes.Add(type);
		}

		protected override void UpdateImpl()
		{
			// Guards against re-entry while a frame is still running; the stopwatch stays running
			// until the finally block stops it.
			if (_updateLoopElapsedTime.IsRunning)
			{
				Log.Debug("Skipping frame since last one is still running.");
				return;
			}
			
			_updateLoopElapsedTime.Reset();
			_updateLoopElapsedTime.Start();

			try
			{
				SendPendingRequests();

				// Sending comes first and may use up the whole budget; when it does, inbound
				// dispatch waits for a later frame.
				if (_updateLoopElapsedTime.ElapsedMilliseconds < Configuration.MaximumUpdateLoopTime.TotalMilliseconds)
				{
					DispatchPendingResponsesAndNotifications();
				}
			}
			finally
			{
				_updateLoopElapsedTime.Stop();
			}
		}

		/// <summary>
		/// Sends queued items in order until the time budget runs out. Items not reached stay
		/// queued for the next frame.
		/// </summary>
		protected virtual void SendPendingRequests()
		{
			lock (PendingOutbox)
			{
				try
				{
					foreach (var item in PendingOutbox)
					{
						if (_updateLoopElapsedTime.ElapsedMilliseconds >= Configuration.MaximumUpdateLoopTime.TotalMilliseconds)
						{
							Log.Debug("Stopping request sending (spent {0}ms, max allowed = {1})", _updateLoopElapsedTime.ElapsedMilliseconds, Configuration.MaximumUpdateLoopTime.TotalMilliseconds);
							break;
						}
						
						try
						{
							SendMessageToChannel(item.Message, item.Channel);
							_succeededCalls.Add(item);
						}
						catch (Exception e)
						{
							// An ignored exception keeps the item queued for a retry, and the loop
							// carries on with the next item.
							if (_ignoredExceptionTypes.Contains(e.GetType()))
							{
								Log.Debug("Caught ignored exception '{0}'.", e);
								_skippedCalls.Add(item);
								continue;
							}

							// A failure that is not ignored marks the channel and is rethrown. In
							// the finally block every queued item of that channel is dropped,
							// except items already skipped by an ignored exception.
							_failedChannels.Add(item.Channel);
							Log.Error("Failed to send message to channel '{0}', cause='{1}', the channel's queued messages will be cleared from the processing queue.", item.Channel, e);
							throw;
						}
					}
				}
				finally
				{
					// clear pending calls
					PendingOutbox.RemoveAll(i => _succeededCalls.Contains(i) || (!_skippedCalls.Contains(i) && _failedChannels.Contains(i.Channel)));
					_failedChannels.Clear();
					_succeededCalls.Clear();
					_skippedCalls.Clear();
				}
			}
		}

		/// <summary>
		/// Items are marked as processed before they are handled, so an item whose handler throws
		/// is still removed and is not dispatched again.
		/// </summary>
		protected virtual void DispatchPendingResponsesAndNotifications()
		{
			lock (PendingInbox)
			{
				try
				{
					foreach (var item in PendingInbox)
					{
						if (_updateLoopElapsedTime.ElapsedMilliseconds >= Configuration.MaximumUpdateLoopTime.TotalMilliseconds)
						{
							Log.Debug("Stopping response processing (spent {0}ms, max allowed = {1})", _updateLoopElapsedTime.ElapsedMilliseconds, Configuration.MaximumUpdateLoopTime.TotalMilliseconds);
							break;
						}
						
						_processedInboundMessages.Add(item);
						HandleInboundMessage(item);
					}
				}
				finally
				{
					PendingInbox.RemoveAll(i => _processedInboundMessages.Contains(i));
					_processedInboundMessages.Clear();
				}
			}
		}

		protected override void OnMessageReadyToBeSent(ProcessableOutboundMessage message, AbstractChannel channel)
		{
			var item = new OutboundQueuedItem
			{
				Message = message,
				Channel = channel
			};
			
			lock (PendingOutbox)
			{
				PendingOutbox.Add(item);
			}
		}

		protected override void OnGameMessageReceived(ProcessedInboundMessage message)
		{
			lock (PendingInbox)
			{
				PendingInbox.Add(message);
			}
		}
		
		/// <summary>
		/// Clears the pending outbound messages of the given channel.
		/// <para>
		/// This can be useful to discard all messages if a given channel got disconnected for instance.
		/// </para>
		/// </summary>
		/// <param name="channel">Target channel</param>
		public void ClearMessagesForChannel(AbstractChannel channel)
		{
			lock (PendingOutbox)
			{
				// Outbound items only; inbound messages that are already queued for this channel
				// are still dispatched.
				PendingOutbox.RemoveAll(item => item.Channel == channel);
			}
		}
	}
}
