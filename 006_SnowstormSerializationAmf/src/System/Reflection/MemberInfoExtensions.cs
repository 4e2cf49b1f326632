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
    }
}
