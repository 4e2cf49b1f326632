/*
 * Holds RPC tasks that wait for a connection and hands them out in order on Flush. A procedure
 * that has a CompressionMethod, keyed by provider class name and procedure name, keeps one waiting
 * task that takes in the parameters of later calls instead of queueing them.
 */
using System;
using System.Collections.Generic;
using allalor.common.typeregistry;
using com.garrarel.snowstorm.communication.task;
using com.garrarel.snowstorm.rpc.messaging;

namespace com.garrarel.snowstorm.rpc
{
	/// <summary>
	/// OfflineAllowed requests waiting, in call order, for the channel to connect.
	/// </summary>
	public class RPCRequestQueue
	{
		private readonly List<RequestTask<RemoteProcedureRequest, RemoteProcedureResponse>> queue = new List<RequestTask<RemoteProcedureRequest, RemoteProcedureResponse>>();
		private readonly Dictionary<string, CompressionMethod> compressionMethods = new Dictionary<string, CompressionMethod>();

		internal RPCRequestQueue()
		{
		}

		public int Count
		{
			get { return queue.Count; }
		}

		public void AddCompressionMethod(BaseRPCProvider provider, string procedureName, CompressionMethod method)
		{
			compressionMethods[Key(TypeRegistry.GetRegisteredClassName(provider.GetType()), procedureName)] = method;
		}

		/// <summary>
		/// A request a CompressionMethod folds into a waiting one returns the waiting task.
		/// </summary>
		internal RequestTask<RemoteProcedureRequest, RemoteProcedureResponse> Enqueue(RequestTask<RemoteProcedureRequest, RemoteProcedureResponse> task)
		{
			RemoteProcedureRequest request = task.Request;
			CompressionMethod method;

			if (compressionMethods.TryGetValue(Key(request.providerCName, request.procedureName), out method))
			{
				// FindLast picks the newest waiting task for this procedure, and the new task is
				// not queued. For a method that joins both lists, a waiting [1] and a new [2]
				// leave the waiting task with [1, 2].
				var waiting = queue.FindLast(t => t.Request.providerCName == request.providerCName && t.Request.procedureName == request.procedureName);
				if (waiting != null)
				{
					waiting.Request.parameters = method(waiting.Request.parameters, request.parameters);
					return waiting;
				}
			}

			queue.Add(task);
			return task;
		}

		internal void Flush(Action<RequestTask> send)
		{
			// The list is copied and cleared before sending, so a task enqueued while send runs
			// waits for the next Flush and does not change the list being walked.
			var tasks = queue.ToArray();
			queue.Clear();

			foreach (var task in tasks)
			{
				send(task);
			}
		}

		private static string Key(string providerCName, string procedureName)
		{
			return providerCName + "#" + procedureName;
		}
	}
}
