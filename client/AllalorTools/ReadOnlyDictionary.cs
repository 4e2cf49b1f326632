using System.Collections.Generic;

namespace AllalorTools
{
    /// <summary>
    /// A read-only view of a dictionary: it shows the dictionary's later changes too.
    /// </summary>
    public class ReadOnlyDictionary<TKey, TValue> : System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue>
    {
        public ReadOnlyDictionary(IDictionary<TKey, TValue> aDictionary) : base(aDictionary)
        {
        }
    }
}
