/*
 * Object reference table for writers, keyed by object identity. storeReference gives each new
 * object the next short id, starting from 0. hasReference and getReferenceId look an object up,
 * and clearReferences restarts the count.
 */
using System;
using System.Collections.Generic;

namespace Snowstorm.Serialization.Amf.Base
{
    public class BaseOutput
    {
        protected short refId = 0;
        public Dictionary<IdentityWrapper, short> refMap;

        protected BaseOutput()
        {
            refMap = new Dictionary<IdentityWrapper, short>();
        }

        /**
        * 
        * @param obj must implement GetHashCode() and Equals().
        */

        protected void storeReference(object obj)
        {
            // Dictionary.Add throws for an object already stored, so callers check hasReference
            // first.
            this.refMap.Add(new IdentityWrapper(obj), refId++);
        }

        protected bool hasReference(object obj)
        {
            return this.refMap.ContainsKey(new IdentityWrapper(obj));
        }

        public void clearReferences()
        {
            refMap.Clear();
            refId = 0;
        }

        protected short getReferenceId(object obj)
        {
            return this.refMap[new IdentityWrapper(obj)];
        }

        /// <summary>
        /// Hashes with the object's own GetHashCode but compares with reference ==, so two equal
        /// but distinct objects get separate ids.
        /// </summary>
        public class IdentityWrapper
        {
            public object mObject;

            public IdentityWrapper(object aObject)
            {
                mObject = aObject;
            }

            public override int GetHashCode()
            {
                return mObject.GetHashCode();
            }

            public override Boolean Equals(Object aObject)
            {
                if (aObject is IdentityWrapper)
                {
                    return ((IdentityWrapper)aObject).mObject == this.mObject;
                }
                else return false;
            }
        }
    }
}
