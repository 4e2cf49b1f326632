/*
 * Assigns sequential short ids to class references in the order they are stored, and looks them up
 * in both directions. Keys are wrapped in IdentityWrapper, so two references count as the same
 * when their names and attribute sets match, even if they are distinct instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Snowstorm.Serialization.Amf.Utils
{
    public class ClassReferenceStorage
    {
        public Dictionary<IdentityWrapper, short> classReferences;
        private short refId;

        public ClassReferenceStorage()
        {
            classReferences = new Dictionary<IdentityWrapper, short>();
        }

        public void storeClassReference(ClassReference classRef)
        {
            // refId++ is evaluated before Add runs, so storing an equal reference twice throws
            // ArgumentException and still uses up an id. The first store gets 0, the next 1.
            classReferences.Add(new IdentityWrapper(classRef), refId++);
        }

        public bool hasClassReference(ClassReference classRef)
        {
            return classReferences.ContainsKey(new IdentityWrapper(classRef));
        }

        public short getClassReferenceId(ClassReference classRef)
        {
            // Throws KeyNotFoundException when absent, so check hasClassReference first.
            return classReferences[new IdentityWrapper(classRef)];
        }

        public ClassReference getClassReference(short refId)
        {
            // Scans all entries, linear in their count, and returns null when no entry has the id.
            foreach (var item in classReferences)
            {
                if (refId.Equals(item.Value))
                {
                    return item.Key.mClassRef;
                }
            }
            return null;
        }

        public class IdentityWrapper
        {
            public ClassReference mClassRef;

            public IdentityWrapper(ClassReference aClassRef)
            {
                this.mClassRef = aClassRef;
            }

            public override int GetHashCode()
            {
                // Hashes only the class name, which stays consistent with Equals because equal
                // wrappers always share a name.
                return this.mClassRef.className.GetHashCode();
            }

            public override bool Equals(object aClassRef)
            {
                if (aClassRef is IdentityWrapper)
                {
                    IdentityWrapper identityWrapper = (IdentityWrapper)aClassRef;
                    if (identityWrapper.mClassRef.className == this.mClassRef.className)
                    {
                        // Attribute order is ignored: ["x","y"] matches ["y","x"]. Both references
                        // need non-null attributeNames, unlike those built with the one-argument
                        // constructor.
                        if (identityWrapper.mClassRef.attributeNames.Count == this.mClassRef.attributeNames.Count)
                        {
                            foreach (string attributeName in this.mClassRef.attributeNames)
                            {
                                if (identityWrapper.mClassRef.attributeNames.IndexOf(attributeName) < 0)
                                {
                                    return false;
                                }
                            }
                            return true;
                        }
                    }
                }
                return false;
            }
        }

    }
}
