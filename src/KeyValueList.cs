/*
 * An ordered list of key-value pairs whose two-argument Add lets collection initializers fill it,
 * with duplicate keys kept.
 */
using System.Collections.Generic;

namespace include
{
    public class KeyValueList<TKey, TValue> : List<KeyValuePair<TKey, TValue>>
    {
        public void Add(TKey key, TValue value)
        {
            Add(new KeyValuePair<TKey, TValue>(key, value));
        }
    }
}
