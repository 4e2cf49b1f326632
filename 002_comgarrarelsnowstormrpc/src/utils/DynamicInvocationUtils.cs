using System;
using System.Globalization;
using System.Reflection;

namespace com.garrarel.snowstorm.rpc.utils
{
	public static class DynamicInvocationUtils
	{
		/// <summary>
		/// Fits received values to the method's parameters: numbers and strings are converted to
		/// the declared type (enums from names or numbers), values past the last regular parameter
		/// are packed into its params array, and missing trailing optional parameters get their
		/// default values. Other count mismatches are left for Invoke to report.
		/// </summary>
		public static void PrepareReflectiveInvokeParameters(MethodInfo method, ref object[] parameters)
		{
			ParameterInfo[] infos = method.GetParameters();
			int last = infos.Length - 1;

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
			else if (parameters.Length < infos.Length && infos[parameters.Length].HasDefaultValue)
			{
				int count = parameters.Length;
				Array.Resize(ref parameters, infos.Length);
				for (int i = count; i < infos.Length; i++)
				{
					parameters[i] = infos[i].DefaultValue;
				}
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

			Type target = Nullable.GetUnderlyingType(type) ?? type;

			if (target.IsEnum)
			{
				return value is string ? Enum.Parse(target, (string)value) : Enum.ToObject(target, value);
			}

			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
			{
				return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
			}

			return value;
		}
	}
}
