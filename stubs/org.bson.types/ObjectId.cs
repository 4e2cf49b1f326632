// Replacement for the BSON ObjectId type (outside code): only the members this project calls.
using System;
using System.Threading;

namespace org.bson.types
{
    /// <summary>
    /// A 12-byte id as three ints: seconds since the epoch, a machine part and a counter.
    /// Equal when all three are equal.
    /// </summary>
    public class ObjectId : IEquatable<ObjectId>
    {
        private static readonly int Machine = new Random().Next();
        private static int counter = new Random().Next();

        public int _time;
        public int _machine;
        public int _inc;

        public static ObjectId GenerateNewId()
        {
            return new ObjectId
            {
                _time = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                _machine = Machine,
                _inc = Interlocked.Increment(ref counter)
            };
        }

        public bool Equals(ObjectId other)
        {
            return other != null && _time == other._time && _machine == other._machine && _inc == other._inc;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ObjectId);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(_time, _machine, _inc);
        }

        public override string ToString()
        {
            return string.Format("{0:x8}{1:x8}{2:x8}", _time, _machine, _inc);
        }
    }
}
