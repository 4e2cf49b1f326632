// Replacement for FullSerializer's fsData (outside code): one JSON value as a tree.
using System.Collections.Generic;

namespace FullSerializer
{
    /// <summary>
    /// A JSON value: null, bool, long, double, string, Dictionary&lt;string, fsData&gt; or List&lt;fsData&gt;.
    /// </summary>
    public sealed class fsData
    {
        internal static readonly fsData Null = new fsData(null);

        internal readonly object Value;

        internal fsData(object value)
        {
            Value = value;
        }

        internal Dictionary<string, fsData> AsDictionary
        {
            get { return Value as Dictionary<string, fsData>; }
        }

        internal List<fsData> AsList
        {
            get { return Value as List<fsData>; }
        }
    }
}
