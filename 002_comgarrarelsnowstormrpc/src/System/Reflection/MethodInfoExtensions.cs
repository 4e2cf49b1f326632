using System.Linq;

namespace System.Reflection
{
	public static class MethodInfoExtensions
	{
		/// <summary>
		/// True when the member carries a T; attribute then holds it.
		/// </summary>
		public static bool IsDefined<T>(this MemberInfo member, ref T attribute, bool inherit) where T : Attribute
		{
			attribute = member.GetCustomAttribute<T>(inherit);
			return attribute != null;
		}

		/// <summary>
		/// The type of the parameter at index, or null when the method has no such parameter.
		/// </summary>
		public static Type GetParameterTypeAt(this MethodInfo method, int index)
		{
			ParameterInfo[] parameters = method.GetParameters();
			return index >= 0 && index < parameters.Length ? parameters[index].ParameterType : null;
		}

		/// <summary>
		/// "Void Name(Int32 a, String b)", with the declaring type before the name when asked.
		/// </summary>
		public static string ToStringSignature(this MethodInfo method, bool withDeclaringType)
		{
			string parameters = string.Join(", ", method.GetParameters().Select(p => p.ParameterType.Name + " " + p.Name).ToArray());
			string owner = withDeclaringType && method.DeclaringType != null ? method.DeclaringType.FullName + "." : string.Empty;
			return string.Format("{0} {1}{2}({3})", method.ReturnType.Name, owner, method.Name, parameters);
		}
	}
}
