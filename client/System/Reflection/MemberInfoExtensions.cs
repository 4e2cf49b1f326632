using System.Linq;
using Snowstorm.Serialization.Amf.Attribute;

namespace System.Reflection
{
    public static class MemberInfoExtensions
    {
        public static bool IsTransient(this MemberInfo memberInfo)
        {
            // Cloner skips every member for which this returns true.
            return memberInfo.GetCustomAttributes(typeof (TransientAttribute), true).Any();
        }

        /// <summary>
        /// True for an indexed property, which has no single value to copy or write.
        /// </summary>
        public static bool IsMultidimensional(this PropertyInfo propertyInfo)
        {
            return propertyInfo.GetIndexParameters().Length > 0;
        }
    }
}
