using System.Threading;

namespace allalor.common.id
{
    /// <summary>
    /// Process-wide increasing ids, starting at 1, safe across threads.
    /// </summary>
    public static class UniqueId
    {
        private static int last;

        public static int Next
        {
            get { return Interlocked.Increment(ref last); }
        }
    }
}
