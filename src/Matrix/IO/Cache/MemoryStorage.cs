/*
 * Holds named XML elements in a dictionary in memory only, with the same rules as the file-backed
 * store. Add ignores a key already present, the indexer setter overwrites, and nothing is
 * persisted.
 */
using System.Collections.Generic;
using Matrix.Xml;

namespace Matrix.IO.Cache
{
    public class MemoryStorage<T> : IKeyValueStorage<T> where T : XmppXElement
    {
        private readonly Dictionary<string, T> dictionary = new Dictionary<string, T>();

        #region IDictionary<T> Members

        public void Clear()
        {
            if (Count == 0)
            {
                return;
            }
            dictionary.Clear();
        }

        public int Count
        {
            get { return dictionary.Count; }
        }

        public bool Contains(string key)
        {
            return dictionary.ContainsKey(key);
        }

        public void Add(string key, T val)
        {
            if (!dictionary.ContainsKey(key))
            {
                dictionary.Add(key, val);
            }
        }

        public T this[string key]
        {
            get
            {
                T ret;
                if (dictionary.TryGetValue(key, out ret))
                    return ret;
                // A stored null and a missing key both read as null here. Contains tells them
                // apart.
                return null;
            }
            set { dictionary[key] = value; }
        }

        public bool Remove(string key)
        {
            return dictionary.Remove(key);
        }

        public Dictionary<string, T>.Enumerator GetEnumerator()
        {
            // This is the dictionary's own enumerator, so changing the store while enumerating
            // throws InvalidOperationException.
            return dictionary.GetEnumerator();
        }

        public Dictionary<string, T>.KeyCollection Keys
        {
            get { return dictionary.Keys; }
        }

        public Dictionary<string, T>.ValueCollection Values
        {
            get { return dictionary.Values; }
        }

        #endregion
    }
}
