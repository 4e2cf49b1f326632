using System;

namespace allalor.common.time
{
    /// <summary>
    /// A clock set to some instant that keeps running from there, in UTC.
    /// </summary>
    public class Clock
    {
        private TimeSpan offset;

        public DateTime CurrentTime
        {
            get { return DateTime.UtcNow + offset; }
            set { offset = value.ToUniversalTime() - DateTime.UtcNow; }
        }
    }
}
