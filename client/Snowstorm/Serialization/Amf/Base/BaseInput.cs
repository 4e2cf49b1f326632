/*
 * Object reference table for readers: each stored object gets the next integer id, starting from
 * 0. getReference maps an id back to its object and returns null for an unknown id.
 */
using System.Collections.Generic;

namespace Snowstorm.Serialization.Amf.Base
{
    public class BaseInput
    {
        protected int refId = 0;
        protected Dictionary<int, object> refMap = new Dictionary<int, object>();

        public BaseInput()
        {
        }

        /**
		 * @param obj must implement GetHashCode() and Equals().
		 */

        protected int storeReference(object obj)
        {
            // Post-increment, so the first stored object gets 0. The overload below overwrites the
            // object at an existing id without using up a new one.
            var refIdInt = refId++;
            refMap.Add(refIdInt, obj);
            return refIdInt;
        }

        protected void storeReference(int refIdInt, object newRef)
        {
            this.refMap[refIdInt] = newRef;
        }

        /**
		 * Reset's the internal reference lookup maps in this context object.
		 */

        public void clearReferences()
        {
            refMap.Clear();
            refId = 0;
        }

        protected object getReference(int id)
        {
            if (refMap.ContainsKey(id))
            {
                return refMap[id];
            }
            else return null;
        }
    }
}
