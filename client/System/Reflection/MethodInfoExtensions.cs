/*
 * Small reflection helpers: an attribute test that also hands back the attribute, a bounds-checked
 * parameter type lookup and a readable method signature.
 */
using System.Linq;

namespace System.Reflection
{
	public static class MethodInfoExtensions
	{
		public static bool IsDefined<T>(this MemberInfo member, ref T attribute, bool inherit) where T : Attribute
		{
			// The ref argument is always overwritten, with null when the attribute is absent.
			attribute = member.GetCustomAttribute<T>(inherit);
			return attribute != null;
		}

		/// <summary>
		/// Null when the method has no such parameter.
		/// </summary>
		public static Type GetParameterTypeAt(this MethodInfo method, int index)
		{
			ParameterInfo[] parameters = method.GetParameters();
			return index >= 0 && index < parameters.Length ? parameters[index].ParameterType : null;
		}

		/// <summary>
		/// "Void Name(Int32 a, String b)".
		/// </summary>
		public static string ToStringSignature(this MethodInfo method, bool withDeclaringType)
		{
			// Type names are short, so a List<int> parameter named items shows as "List`1 items".
			string parameters = string.Join(", ", method.GetParameters().Select(p => p.ParameterType.Name + " " + p.Name).ToArray());
			string owner = withDeclaringType && method.DeclaringType != null ? method.DeclaringType.FullName + "." : string.Empty;
			return string.Format("{0} {1}{2}({3})", method.ReturnType.Name, owner, method.Name, parameters);
		}
	}
}
