/*
 * Wraps a ConcurrentDictionary and exposes only add and remove as changes. Each change is made
 * first and announced after, so handlers see the new state. The dictionary's own atomic operations
 * are the only locking.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.ComponentModel;

namespace DopplerDFLibrary
{
    /// <summary>
    /// A thread-safe dictionary that raises CollectionChanged and PropertyChanged (Count) when an
    /// entry is added or removed. Events are raised on the thread that made the change.
    /// </summary>
    public class ObservableConcurrentDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly ConcurrentDictionary<TKey, TValue> dictionary = new ConcurrentDictionary<TKey, TValue>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public ICollection<TValue> Values => dictionary.Values;
        public int Count => dictionary.Count;

        public bool TryAdd(TKey key, TValue value)
        {
            // A failed add, such as one with a duplicate key, raises no event.
            if (!dictionary.TryAdd(key, value)) return false;
            OnChanged(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value));
            return true;
        }

        public bool TryRemove(TKey key, out TValue value)
        {
            // Removing a missing key raises nothing, and value is left at its default.
            if (!dictionary.TryRemove(key, out value)) return false;
            OnChanged(NotifyCollectionChangedAction.Remove, new KeyValuePair<TKey, TValue>(key, value));
            return true;
        }

        public bool ContainsKey(TKey key) => dictionary.ContainsKey(key);
        public bool TryGetValue(TKey key, out TValue value) => dictionary.TryGetValue(key, out value);
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => dictionary.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => dictionary.GetEnumerator();

        /// <summary>
        /// Events fire after the change and outside any lock, so another thread may have changed
        /// the dictionary again before a handler reads Count.
        /// </summary>
        private void OnChanged(NotifyCollectionChangedAction action, KeyValuePair<TKey, TValue> item)
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(action, item));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
        }
    }
}
