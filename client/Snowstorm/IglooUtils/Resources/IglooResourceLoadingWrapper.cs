/*
 * Loads resources by calling, through reflection, methods on the BelmeZa RData and Data types, or
 * UnityEngine.Resources.Load when bypassed. The static constructor resolves the three MethodInfo
 * fields once via TypeRegistry and throws if a type or method is missing. Load(path, type) turns
 * the path and type into an RData value with FromPath, then hands it to Data.GetResources; errors
 * in either call are logged and give null. Load<T> casts that result.
 */
using System;
using System.Reflection;
using allalor.common.log;
using allalor.common.typeregistry;
using Snowstorm.IglooUtils.Resources.Exceptions;

namespace Snowstorm.IglooUtils.Resources
{
	public class IglooResourceLoadingWrapper
	{
		private const string ResourcesClassName = "UnityEngine.Resources";

		private const string TypeNotFoundFormat =
			"The type or namespace name '{0}' could not be found " +
			"(have you done 'AssemblyTypeUtil.RegisterAssembly(typeof({0}).Assembly)' ?).";

		/// <summary>
		/// True only once every reflected method lookup in the static constructor has succeeded.
		/// </summary>
		public static readonly bool IsInit;
		
		private static readonly MethodInfo RDataFromPath;
		
		private static readonly MethodInfo DataGetResources;
		
		private static readonly MethodInfo UnityResourcesLoad;

		/// <summary>
		/// An exception thrown here reaches callers as a TypeInitializationException, and later
		/// uses of the type keep failing.
		/// </summary>
		static IglooResourceLoadingWrapper()
		{
			/* Initialisation of internal methods */
			var resourcesClass = TypeRegistry.GetTypeFromClassName(ResourcesClassName);
			// The registry result counts as missing when it is null or just object.
			if (resourcesClass == null || resourcesClass == typeof(object))
			{
				throw new ReflectionTypeLoadException(new Type[2],
					new Exception[]
					{
						new TypeLoadException(string.Format(TypeNotFoundFormat, ResourcesClassName)),
					});
			}
			try
			{
				UnityResourcesLoad = resourcesClass
					.GetMethod("Load", new []{typeof(string), typeof(Type)});
			}
			catch (Exception e)
			{
				throw new ReflectionTypeLoadException(new Type[2],
					new[]
					{
						new TypeLoadException(string.Format(TypeNotFoundFormat, ResourcesClassName)),
						e,
					});
			}
			
			var rdataClass = TypeRegistry.GetTypeFromClassName(IglooResourceLoadingConstants.RdataCname);
			var dataClass = TypeRegistry.GetTypeFromClassName(IglooResourceLoadingConstants.DataCname);

			// Both BelmeZa types must resolve before either method lookup; one failure reports
			// both names.
			if (rdataClass == null || rdataClass == typeof(object) || dataClass == null || dataClass == typeof(object))
			{
				throw new ReflectionTypeLoadException(new Type[2],
					new Exception[]
					{
						new TypeLoadException(string.Format(TypeNotFoundFormat, IglooResourceLoadingConstants.RdataCname)),
						new TypeLoadException(string.Format(TypeNotFoundFormat, IglooResourceLoadingConstants.DataCname)),
					});
			}
			try
			{
				RDataFromPath = rdataClass
					.GetMethod("FromPath", new []{typeof(string), typeof(Type)});
				// GetResources is looked up with the RData type itself as its single parameter, so
				// FromPath's result can be passed straight through.
				DataGetResources = dataClass
					.GetMethod("GetResources", new []{rdataClass});
				// GetMethod gives null, not an exception, when a signature no longer matches.
				if (RDataFromPath == null || DataGetResources == null)
					throw new MissingMethodException(IglooResourceLoadingConstants.RdataCname + ".FromPath or " + IglooResourceLoadingConstants.DataCname + ".GetResources");
				IsInit = true;
			}
			catch (Exception e)
			{
				throw new IglooResourceLoadingWrapperInitialisationException(
					"Breaking Changes detected => This exception indicates that a method signature as changed " +
					"in the 'BelmeZa' Assembly. " +
					"Check innerException for details.", e);
			}
		}

		/// <summary>
		/// When true, Load skips BelmeZa entirely and calls UnityEngine.Resources.Load directly.
		/// </summary>
		[Obsolete("Should not be used by projects.")]
		public static bool ForceBypassIgloo { get; set; } = false;

		
		/// <summary>
		/// Uses the BelmeZa.Data strongly typed method to load the resource.
		/// Returns null if resolution when fail.
		/// </summary>
		/// <typeparam name="T">The expected type of the resource.</typeparam>
		/// <param name="path">The path of the resource.</param>
		/// <returns>The loaded resource or null.</returns>
		public static T Load<T>(string path) where T : class
		{
			// The as cast gives null, not an exception, when the loaded object is not a T.
			return Load(path, typeof(T)) as T;
		}
		
		/// <summary>
		/// Uses the BelmeZa.Data method to load the resource.
		/// Returns null if resolution when fail.
		/// </summary>
		/// <param name="path">The path of the resource.</param>
		/// <param name="resourceType">The type of the resource.</param>
		/// <returns>The loaded resource or null.</returns>
		public static object Load(string path, Type resourceType)
		{
			// An empty path is rejected the same way as null, with ArgumentNullException.
			if (string.IsNullOrEmpty(path))
				throw new ArgumentNullException(nameof(path));
			if (resourceType == null)
				throw new ArgumentNullException(nameof(resourceType));
			if (!IsInit)
			{
				throw new InvalidOperationException(string.Format("Wrapper not initialized properly, " +
				                                    "a '{0}' " +
				                                    "or '{1}' " +
				                                    "exception was probably thrown by the Type initializer.",
					typeof(ReflectionTypeLoadException).FullName,
					typeof(IglooResourceLoadingWrapperInitialisationException).FullName));
			}

			// The bypass returns Unity's result as is, without the logging and null-on-failure
			// handling below.
			if (ForceBypassIgloo) return UnityResourcesLoad.Invoke(null, new object[] {path, resourceType});
			
			object irdata;


			try
			{
				// FromPath is static, so null is the target; the result is kept as object because
				// RData is only known at runtime.
				irdata = RDataFromPath.Invoke(null, new object[]{path, resourceType});
			}
			catch (Exception e)
			{
				Log.Error("Exception occurred in BelmeZa.RData.FromPath(string, Type) with parameters '{0}', '{1}'. " +
				          "Check exception details below.\n{2}",
					path, resourceType, e);
				return null;
			}
			try
			{
				// Exceptions from the invoked method arrive wrapped in a
				// TargetInvocationException, which is caught and logged here like any other.
				return DataGetResources.Invoke(null, new[] {irdata});
			}
			catch (Exception e)
			{
				Log.Error("Exception occurred in BelmeZa.Data.GetResources(RData) with parameter '{0}'. " +
				          "Check exception details below.\n{1}",
					irdata, e);
				return null;
			}
		}
		
	}
}
