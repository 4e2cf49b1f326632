using System.Collections.Generic;

namespace Snowstorm.Serialization.Amf.Amf3
{
    /// <summary>
    /// An object whose class nothing registered: its members by name, and the class name it came with.
    /// </summary>
    public class ASObject : Dictionary<string, object>
    {
        public string TypeName { get; set; }

        public ASObject(string typeName)
        {
            TypeName = typeName;
        }
    }
}
