using System.Threading;

namespace allalor.common.atomic
{
    public class AtomicBoolean
    {
        private int value;

        public AtomicBoolean(bool initialValue)
        {
            value = initialValue ? 1 : 0;
        }

        /// <summary>
        /// Sets the value to update if it equals expect; true when it did.
        /// </summary>
        public bool CompareAndSet(bool expect, bool update)
        {
            int e = expect ? 1 : 0;
            return Interlocked.CompareExchange(ref value, update ? 1 : 0, e) == e;
        }
    }
}
