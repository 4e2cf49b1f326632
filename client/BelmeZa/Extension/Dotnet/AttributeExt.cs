using System;

namespace BelmeZa.Extension.Dotnet
{
    public static class AttributeExt
    {
        /// <summary>The T attribute on the enum member aValue, else null.</summary>
        public static T GetAttributeExt<T>(this Enum aValue) where T : Attribute
        {
            var field = aValue.GetType().GetField(aValue.ToString());
            return field == null ? null : (T)Attribute.GetCustomAttribute(field, typeof(T));
        }
    }
}
