/*
 * Fits received arguments to a method's signature before a reflective call. Trailing values are
 * packed into a params array first, then each argument is converted to its parameter's type.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace com.garrarel.snowstorm.rpc.utils
{
	public static class DynamicInvocationUtils
	{
		/// <summary>
		/// Converts received values to the parameter types and packs those past the last regular
		/// parameter into its params array.
		/// </summary>
		public static void PrepareReflectiveInvokeParameters(MethodInfo method, ref object[] parameters)
		{
			ParameterInfo[] infos = method.GetParameters();
			int last = infos.Length - 1;

			// Packing is skipped when exactly one value sits in the params slot and it is null or
			// already an array. For (int a, params int[] b), the values 1, 2, 3 become 1 and an
			// int[] of 2 and 3.
			if (last >= 0 && parameters.Length >= last && infos[last].IsDefined(typeof(ParamArrayAttribute), false)
				&& !(parameters.Length == infos.Length && (parameters[last] == null || infos[last].ParameterType.IsInstanceOfType(parameters[last]))))
			{
				Type elementType = infos[last].ParameterType.GetElementType();
				Array rest = Array.CreateInstance(elementType, parameters.Length - last);
				for (int i = 0; i < rest.Length; i++)
				{
					rest.SetValue(ConvertValue(parameters[last + i], elementType), i);
				}

				Array.Resize(ref parameters, infos.Length);
				parameters[last] = rest;
			}

			for (int i = 0; i < Math.Min(parameters.Length, infos.Length); i++)
			{
				parameters[i] = ConvertValue(parameters[i], infos[i].ParameterType);
			}
		}

		private static object ConvertValue(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value))
			{
				return value;
			}

			// Converts with the invariant culture, and only when both value and target are
			// IConvertible; anything else passes through as it came.
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
			{
				return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			}

			return value;
		}
	}
}
