// Stand-in for the IL2CPP interop layer's Il2CppSystem types; like them, the dictionary implements no System collection interface.
using System.Collections.Generic;

namespace Il2CppSystem
{
    public class Object
    {
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public struct KeyValuePair<TKey, TValue>
    {
        public TKey Key { get; set; }
        public TValue Value { get; set; }
    }

    public class Dictionary<TKey, TValue> : Object
    {
        private readonly System.Collections.Generic.Dictionary<TKey, TValue> entries = new System.Collections.Generic.Dictionary<TKey, TValue>();

        public int Count => entries.Count;

        public void Add(TKey key, TValue value) => entries.Add(key, value);

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            foreach (System.Collections.Generic.KeyValuePair<TKey, TValue> pair in entries)
            {
                yield return new KeyValuePair<TKey, TValue> { Key = pair.Key, Value = pair.Value };
            }
        }
    }
}
