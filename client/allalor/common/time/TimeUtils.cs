using System;

namespace allalor.common.time
{
    public static class TimeUtils
    {
        /// <summary>
        /// Milliseconds since the Unix epoch, as a UTC DateTime.
        /// </summary>
        public static DateTime TimeStampToDateTime(long timeStamp)
        {
            return DateTime.UnixEpoch.AddMilliseconds(timeStamp);
        }
    }
}
