/*
 * Marker attribute with no data, usable once per field or property and not inherited by overrides.
 */
using System;

namespace Snowstorm.Serialization.Amf.Attribute
{
    [AttributeUsageAttribute(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public sealed class TransientAttribute : System.Attribute
    {
        public TransientAttribute() { }
    }
}
