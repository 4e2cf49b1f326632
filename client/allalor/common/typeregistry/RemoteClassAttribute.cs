using System;

namespace allalor.common.typeregistry
{
    /// <summary>
    /// Gives a class the name it travels under; TypeRegistry uses it instead of the full name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum, AllowMultiple = false, Inherited = false)]
    public sealed class RemoteClassAttribute : Attribute
    {
        public string alias;
    }
}
