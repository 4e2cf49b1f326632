/*
 * Holds a class name, a type byte and attribute names, which ClassReferenceStorage compares. The
 * single-argument constructor leaves type at 0 and attributeNames null.
 */
using System.Collections.Generic;

namespace Snowstorm.Serialization.Amf.Utils
{
    public class ClassReference
    {
        public string className;
        public byte type;
        public List<string> attributeNames;

        public ClassReference(string className, byte type, List<string> attributeNames)
        {
            this.className = className;
            this.type = type;
            this.attributeNames = attributeNames;
        }

        public ClassReference(string className)
        {
            this.className = className;
        }


    }
}
