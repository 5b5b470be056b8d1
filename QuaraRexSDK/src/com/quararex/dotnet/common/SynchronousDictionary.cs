using System.Collections.Generic;

namespace com.quararex.dotnet.common
{
    /// <summary>
    /// Custom Synchronous Dictionary that wraps
    /// the .Net Framework Dictionary.
    /// </summary>
    public class SynchronousDictionary<TKey, TValue> where TValue : class {
        /// <summary>
        /// Every read and write of _dictionary happens under _lock. TValue is limited to reference
        /// types so that null can mean "no entry".
        /// </summary>
        Dictionary<TKey, TValue> _dictionary;
        private readonly object _lock = new object();

        public SynchronousDictionary() {
            _dictionary = new Dictionary<TKey, TValue>();
        }
        public SynchronousDictionary(int capacity) {
            _dictionary = new Dictionary<TKey, TValue>(capacity);
        }
        public SynchronousDictionary(IEqualityComparer<TKey> comparer) {
            _dictionary = new Dictionary<TKey, TValue>(comparer);
        }
        public SynchronousDictionary(Dictionary<TKey, TValue> dictionary) {
            // Copies the entries, so later changes to the passed dictionary do not show up here.
            _dictionary = new Dictionary<TKey, TValue>(dictionary);
        }
        public SynchronousDictionary(int capacity, IEqualityComparer<TKey> comparer) {
            _dictionary = new Dictionary<TKey,TValue>(capacity, comparer);
        }
        public SynchronousDictionary(Dictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer) {
            _dictionary = new Dictionary<TKey, TValue>(dictionary, comparer);
        }


        /// <summary>
        /// Thread safe HASHADD for Synchronous Calls
        /// </summary>
        public TValue Add(TKey key, TValue value) {
            // Returns the value that was replaced, or null if the key was new. A stored null value
            // also comes back as null.
            TValue retVal = null;
            lock (_lock) {
                // The check and the write share one lock, so two concurrent Adds of a new key
                // cannot both reach Dictionary.Add and throw on a duplicate.
                if (_dictionary.ContainsKey(key)) {
                    retVal = _dictionary[key];
                    _dictionary[key] = value;
                }
                else {
                    _dictionary.Add(key, value);
                }
            }
            return retVal;
        }
        /// <summary>
        /// Thread safe REMOVE of Thing
        /// </summary>
        public TValue Remove(TKey key) {
            TValue retVal = null;
            // A null key returns null without touching the dictionary, which would otherwise throw
            // ArgumentNullException.
            if (key != null) {
                lock (_lock) {
                    if (_dictionary.ContainsKey(key)) {
                        retVal = _dictionary[key];
                        _dictionary.Remove(key);
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Thread safe lookup of a Value by its Key
        /// </summary>
        public TValue this[TKey key] {
            get {
                lock (_lock) {
                    TValue retValue = null;
                    if (_dictionary.ContainsKey(key)) {
                        retValue = _dictionary[key];
                    }
                    return retValue;
                }
            }
        }

        /// <summary>
        /// Gets all Keys in Dictionary
        /// </summary>
        public ICollection<TKey> Keys {
            get {
                // The snapshot is taken under the lock, so callers can enumerate it while other
                // threads change the dictionary.
                ICollection<TKey> list = new List<TKey>();
                lock (_lock) {
                    foreach (TKey k in _dictionary.Keys) {
                        list.Add(k);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Get all Values in Dictionary, for now we use the .Net Frameworks ICollection Implementation
        /// of the Values.  
        /// </summary>
        public ICollection<TValue> Values {
            get {
                // Snapshot like Keys. Two separate calls to Keys and Values may not line up if an
                // entry changed in between.
                ICollection<TValue> list = new List<TValue>();
                lock (_lock) {
                    foreach (TValue v in _dictionary.Values) {
                        list.Add(v);
                    }
                }
                return list;
            }
        }
        /// <summary>
        /// Returns a shallor copy of the current Map
        /// </summary>
        public IDictionary<TKey, TValue> Map {
            get {
                IDictionary<TKey, TValue> dictionary = null;
                lock (_lock) {
                    // Only the dictionary is copied. The values are the same object references, so
                    // changes to them are seen by both.
                    dictionary = new Dictionary<TKey, TValue>(this._dictionary);
                }
                if (dictionary == null) {
                    dictionary = new Dictionary<TKey, TValue>();
                }
                return dictionary;
            }
        }
        /// <summary>
        /// Used to Clear this Collection
        /// </summary>
        public void Clear() {
            lock (_lock) {
                _dictionary.Clear();
            }
        }
        /// <summary>
        /// Used to Test to see id Dictionary Contains a Key
        /// </summary>
        public bool ContainsKey(TKey key) {
            bool retVal = false;
            lock (_lock) {
                retVal = _dictionary.ContainsKey(key);
            }
            return retVal;
        }
        /// <summary>
        /// Uses to determine if Dictionary Contains a Value entry
        /// This method uses the .NET Framework ContainsValue method
        /// </summary>
        public bool ContainsValue(TValue value) {
            bool retVal = false;
            lock (_lock) {
                // Linear scan over all values while holding the lock, so other callers wait for
                // the whole scan.
                retVal = _dictionary.ContainsValue(value);
            }
            return retVal;

        }
        /// <summary>
        /// Return the Count property
        /// </summary>
        public int Count {
            get {
                int count = 0;
                lock (_lock) {
                    // The count can be out of date as soon as the lock is released.
                    count = _dictionary.Count;
                }
                return count;
            }
        }
        public bool IsReadOnly {
            get {
                return false;
            }
        }
    }
}
