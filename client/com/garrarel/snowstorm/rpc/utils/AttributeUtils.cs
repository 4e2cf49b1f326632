/*
 * Strips a trailing "Attribute" from a type name, so ObsoleteAttribute gives Obsolete; other names
 * come back unchanged.
 */
using System;

namespace com.garrarel.snowstorm.rpc.utils
{
	public static class AttributeUtils
	{
		public static string GetSimpleName(Type attributeType)
		{
			const string suffix = "Attribute";
			string name = attributeType.Name;
			return name.EndsWith(suffix, StringComparison.Ordinal) ? name.Substring(0, name.Length - suffix.Length) : name;
		}
	}
}
