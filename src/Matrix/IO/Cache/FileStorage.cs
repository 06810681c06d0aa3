/*
 * Keeps named XML elements in a dictionary and mirrors them to an XML file. Setting FileName
 * reloads from that file. Each call that changes the content rewrites the whole file as a
 * SecondaryValueElement root with one NamedXmlElement per pair, which is the shape Load reads
 * back. Until FileName is set, Save does nothing, so entries live only in memory.
 */
using System.Collections.Generic;
using System.IO;
using Matrix.Xml;

namespace Matrix.IO.Cache
{
    public class FileStorage<T> : IKeyValueStorage<T> where T : XmppXElement
    {
        private string m_sFilename;
        private readonly Dictionary<string, T> dictionary = new Dictionary<string, T>();

        public FileStorage()
        {
        }

        public string FileName
        {
            get { return m_sFilename; }
            set
            {
                // Load clears the dictionary first, so entries added before FileName is set are
                // lost, even when the file does not exist.
                m_sFilename = value;
                Load();
            }
        }
        #region IDictionary<T> Members

        public void Clear()
        {
            // Clearing an empty store skips Save, so no file is written or touched.
            if (Count == 0)
            {
                return;
            }
            dictionary.Clear();
            Save();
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
            // A duplicate key is ignored, leaving both the old value and the file unchanged. The
            // indexer setter overwrites instead.
            if (!dictionary.ContainsKey(key))
            {
                dictionary.Add(key, val);
                Save();
            }
        }

        public T this[string key]
        {
            get
            {
                T ret;
                if (dictionary.TryGetValue(key, out ret))
                    return ret;
                // A missing key gives null rather than an exception.
                return null;
            }
            set
            {
                dictionary[key] = value;
                Save();
            }
        }

        public bool Remove(string key)
        {
            bool removed = dictionary.Remove(key);
            if (removed)
                Save();

            return removed;
        }

        public Dictionary<string, T>.Enumerator GetEnumerator()
        {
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

        private void Load()
        {
            dictionary.Clear();
            if (!File.Exists(m_sFilename))
                return;

            StreamReader reader = new StreamReader(m_sFilename);
            string content = reader.ReadToEnd();
            reader.Close();

            XmppXElement rootElement = XmppXElement.LoadXml(content);
            // A file whose root is any other element leaves the store empty.
            if (!(rootElement is SecondaryValueElement))
            {
                return;
            }
            
            IEnumerable<NamedXmlElement> elements = rootElement.Elements<NamedXmlElement>();
            foreach (NamedXmlElement pair in elements)
            {
                // Pairs whose first element is not a T are skipped without any error.
                if (pair.GetFirstElement() is T)
                {
                    dictionary[pair.GetName()] = (T)pair.GetFirstElement();
                }
            }            
        }

        private void Save()
        {
            if (m_sFilename == null)
                return;

            lock (this)
            {
                SecondaryValueElement collection = new SecondaryValueElement();
                foreach (KeyValuePair<string, T> pair in dictionary)
                {
                    NamedXmlElement item = new NamedXmlElement();
                    item.SetFirstElement(pair.Value);
                    item.SetName(pair.Key);
                    collection.Add(item);
                }

                // The file is rewritten from the whole dictionary on every change, so the cost
                // grows with the number of entries.
                collection.Save(m_sFilename);
            }
        }
    }
}
