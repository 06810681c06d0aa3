/*
 * Describes a string-keyed store of XmppXElement-derived values with add, lookup, indexer, removal
 * and enumeration.
 */
using System.Collections.Generic;
using Matrix.Xml;

namespace Matrix.IO.Cache
{
	public interface IKeyValueStorage<T> where T : XmppXElement
	{
		void Clear();

		int Count { get; }

		bool Contains(string key);

		void Add(string key, T val);

		T this[string key] { get; set; }

		bool Remove(string key);

		/// <summary>
		/// The returned enumerator and collection types belong to Dictionary&lt;string, T&gt;, so
		/// an implementation must be backed by such a dictionary.
		/// </summary>
		Dictionary<string, T>.Enumerator GetEnumerator();

		Dictionary<string, T>.KeyCollection Keys { get; }

		Dictionary<string, T>.ValueCollection Values { get; }
	}
}
