/*
 * Maps incoming remote procedure messages to handler methods on registered provider objects.
 * Register scans a provider's methods by reflection and stores one Route per CompositeKey;
 * RouteResponse, RouteNotification and RouteException later build a key from the message, look it
 * up and invoke the method with the message's values. Exception dispatch walks up the exception's
 * base types until a handler is found or AppException is reached, and logs when none exists.
 * Registration must come before dispatch, since a missing normal route throws.
 */
using System;
using System.Reflection;
using allalor.common.log;
using com.garrarel.snowstorm.rpc.attributes;
using com.garrarel.snowstorm.rpc.exception;
using com.garrarel.snowstorm.rpc.messaging;
using com.garrarel.snowstorm.communication.messaging.exceptions;
using com.garrarel.snowstorm.communication.task;
using System.Collections.Generic;
using com.garrarel.snowstorm.rpc.utils;
using System.Linq;
using allalor.common.typeregistry;
using allalor.common.utils;

namespace com.garrarel.snowstorm.rpc.router
{
	public class RPCRouter
    {
        /// <summary>
        /// One route per key; later duplicates are logged and dropped by AddRoute, so the first
        /// registration wins.
        /// </summary>
        private Dictionary<CompositeKey, Route> remoteProcedureRoutes;

		public RPCRouter()
        {
            remoteProcedureRoutes = new Dictionary<CompositeKey, Route>();
        }

        public void Register(object provider)
        {
            // Public and non-public instance methods are scanned, so handlers need not be public.
            var methods = provider.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

			foreach (MethodInfo methodInfo in methods)
            {
				ResponseAttribute requestResponseAttribute = null;
				NotificationAttribute notificationAttribute = null;

				// The checks are exclusive in this order: a method with [Response] is never also
				// registered as notification or exception handler.
				if (methodInfo.IsDefined(ref requestResponseAttribute, true))
                {
					AddRoute(provider, requestResponseAttribute, methodInfo);
                }
				else
				if (methodInfo.IsDefined(ref notificationAttribute, true))
                {
					AddRoute(provider, notificationAttribute, methodInfo);
                }
				else
				if (methodInfo.IsDefined(typeof(ExceptionHandlerAttribute), true))
                {
					// ExceptionHandler allows multiple uses, so each attribute instance adds its
					// own route.
					var attributes = methodInfo.GetCustomAttributes<ExceptionHandlerAttribute>(true);
					foreach (ExceptionHandlerAttribute attribute in attributes)
					{
						AddExceptionRoute(provider, attribute, methodInfo);
					}
                }
            }
        }

		private void AddRoute(object provider, RemoteProcedureAttribute attribute, MethodInfo methodInfo)
		{
		    // Keys use the TypeRegistry class name of the provider, which must equal the
		    // providerCName carried by incoming messages.
		    string providerCName = TypeRegistry.GetRegisteredClassName(provider.GetType());

		    var compositeKey = new CompositeKey(providerCName, attribute);
			var route = new Route(provider, methodInfo);

			AddRoute(compositeKey, route);

		}

		private void AddExceptionRoute(object provider, ExceptionHandlerAttribute attribute, MethodInfo methodInfo)
		{
			// The handled exception type is read from the first parameter, or from the second when
			// the first is a RequestTask: Handle(RequestTask t, XException e) keys on XException.
			Type exceptionType = methodInfo.GetParameterTypeAt(0);

			if (!typeof(AppException).IsAssignableFrom(exceptionType) && typeof(RequestTask).IsAssignableFrom(exceptionType))
			{
				exceptionType = methodInfo.GetParameterTypeAt(1);
			}

			// Methods whose chosen parameter is not an AppException are logged and not registered.
			if (!typeof(AppException).IsAssignableFrom(exceptionType))
			{
				Log.Error(	"Bad Route Format\r\n"+
							"##################################################\r\n"+
							"Method assigned with an [ExceptionHandler] attribute must receive a single parameter. That parameter must be an AppException, or an AppException subclass.\r\n"+
							"Faulty method:\r\n"+
							"\t{0}\r\n"+
							"suggestions:\r\n"+
							"\t{1}#{2}(AppException exception)\r\n"+
							"\t{1}#{2}(UserException exception)\r\n"+
							"\t{1}#{2}(CustomUserException exception)\r\n"+
							"Badly formated route has been discarded.\r\n"+
							"##################################################\r\n", methodInfo.ToStringSignature(true), methodInfo.DeclaringType.Name, methodInfo.Name);
				return;
			}

		    string providerCName = TypeRegistry.GetRegisteredClassName(provider.GetType());

		    var compositeKey = new CompositeKey(providerCName, attribute, exceptionType);
			var route = new Route(provider, methodInfo);
			
			AddRoute(compositeKey, route);
		}

		private void AddRoute(CompositeKey key, Route route)
		{
			Route existingRoute;

			if (remoteProcedureRoutes.TryGetValue(key, out existingRoute))
			{
				Log.Error(	"Route Conflict.\r\n"+
							"##################################################\r\n"+
							"A route already exist for [{0}(procedureName = \"{1}\")].\r\n"+
							"existing route:\r\n"+
							"\t[{0}(procedureName = \"{1}\")]\r\n"+
							"\t{2}\r\n"+
							"conflict route:\r\n"+
							"\t[{0}(procedureName = \"{1}\")]\r\n"+
							"\t{3}\r\n"+
							"The conflicting route has been discarded.\r\n"+
							"##################################################", AttributeUtils.GetSimpleName(key.attributeType), key.procedureName, existingRoute.methodInfo.ToStringSignature(true), route.methodInfo.ToStringSignature(true));
			}
			else
			{
				remoteProcedureRoutes.Add(key, route);
			}
		}

		internal Route GetRoute(CompositeKey key)
        {
           // The indexer throws KeyNotFoundException for a key with no route.
           return remoteProcedureRoutes[key];
        }

        internal void RouteResponse(RemoteProcedureResponse response, RequestTask task)
        {
			// Responses carrying an exception skip the [Response] handler entirely.
			if (response.exception != null)
			{
				RouteExceptionImpl(response, task);
			}
			else
			{
				Route(response, task);
			}
        }

        internal void RouteException(IRemoteProcedure procedure, RequestTask task)
        {
            RouteExceptionImpl(procedure, task);
        }

        internal void RouteNotification(RemoteProcedureNotification notification)
        {
            Route(notification);
        }

		private void Route(IRemoteProcedure routable, RequestTask task = null)
		{
			CompositeKey compositeKey = new CompositeKey(routable);
			Route route;

			if (!remoteProcedureRoutes.TryGetValue(compositeKey, out route))
			{
				throw new RemoteProcedureException("Route not found for {0}", routable.ToString());
			}
			// Result must be non-null here; its value list becomes the handler's arguments.
			object[] parameters = GetParameters(route, task, routable.Result.value);
			route.Invoke(parameters);
		}

		private void RouteExceptionImpl(IRemoteProcedure routable, RequestTask task)
		{
			CompositeKey compositeKey = new CompositeKey(routable);
			Route route;

			// Walks up base types, e.g. X, then its parent, then AppException, stopping at the
			// first registered handler or once AppException itself has been tried.
			while (!remoteProcedureRoutes.TryGetValue(compositeKey, out route))
			{
				if (compositeKey.exceptionType == typeof(AppException))
				{
					break;
				}

				compositeKey.exceptionType = compositeKey.exceptionType.BaseType;
			}

			// With no handler anywhere in the chain, the exception is only logged, not rethrown.
			if (route == null)
			{
				Log.Error("inbound AppException (Default handler):\r\n => {0}", task.BuildExceptionErrorMessage(routable.Exception));
			}
			else
			{
				// The exception becomes the sole argument, after the task if the handler takes
				// one.
				object[] parameters = GetParameters(route, task, new List<object>() { routable.Exception });
				route.Invoke(parameters);
			}
		}

		private object[] GetParameters(Route route, RequestTask task, List<object> arguments)
		{
			// A handler whose first parameter is a RequestTask gets the task prepended, e.g.
			// arguments [a, b] become [task, a, b]. The insert changes the passed list itself,
			// including a message's Result.value.
			if (typeof(RequestTask).IsAssignableFrom(route.methodInfo.GetParameterTypeAt(0)))
			{
				if (arguments == null)
				{
					arguments = new List<object>();
				}
				arguments.Insert(0, task);
			}

			object[] parameters = (arguments != null) ? arguments.ToArray() : new object[0];
			DynamicInvocationUtils.PrepareReflectiveInvokeParameters(route.methodInfo, ref parameters);
			return parameters;
		}

        public void Dump()
        {
            Log.Debug(remoteProcedureRoutes.Values.ToStringElement(true));
        }
    }
}
