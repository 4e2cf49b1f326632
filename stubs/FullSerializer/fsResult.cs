// Replacement for FullSerializer's fsResult (outside code): a success, or the failures met on the way.
using System;

namespace FullSerializer
{
    public struct fsResult
    {
        /// <summary>Null when it succeeded; else every failure, one a line.</summary>
        private readonly string _error;

        private fsResult(string error)
        {
            _error = error;
        }

        public static fsResult Success
        {
            get { return default(fsResult); }
        }

        internal static fsResult Fail(string error)
        {
            return new fsResult(error);
        }

        internal bool Succeeded
        {
            get { return _error == null; }
        }

        /// <summary>Fails when either side failed, keeping both messages.</summary>
        public static fsResult operator +(fsResult a, fsResult b)
        {
            if (a._error == null) return b;
            if (b._error == null) return a;
            return new fsResult(a._error + "\n" + b._error);
        }

        public void AssertSuccess()
        {
            if (_error != null) throw new InvalidOperationException(_error);
        }
    }
}
