using System;
using System.Collections;
using System.Collections.Generic;

namespace BrutalLegendModManager.Utilities
{
    public enum DuplicateKeyHandler
    {
        Fail,
        Skip,
        Replace,
    }

    /// <summary>
    /// A list in insertion order where each item has a key, taken by a selector and compared by
    /// the given comparer.
    /// </summary>
    public class KeyedList<TKey, TValue> : IEnumerable<TValue>
    {
        private readonly List<TValue> items = new List<TValue>();
        private readonly Dictionary<TKey, int> keyToIndex;
        private readonly Func<TValue, TKey> keySelector;

        public KeyedList(IEnumerable<TValue> items, Func<TValue, TKey> keySelector, IEqualityComparer<TKey> comparer, DuplicateKeyHandler duplicateHandler)
            : this(keySelector, comparer)
        {
            this.AddRange(items, duplicateHandler);
        }

        public KeyedList(Func<TValue, TKey> keySelector, IEqualityComparer<TKey> comparer)
        {
            this.keySelector = Ensure.ArgNotNull(keySelector, nameof(keySelector));
            this.keyToIndex = new Dictionary<TKey, int>(comparer);
        }

        public int Count => this.items.Count;

        public bool ContainsKey(TKey key) => this.keyToIndex.ContainsKey(key);

        public TValue ByKey(TKey key)
        {
            if (!this.keyToIndex.TryGetValue(key, out int index))
            {
                throw new KeyNotFoundException($"The key '{key}' was not found.");
            }
            return this.items[index];
        }

        public TValue ByKeyOrFallback(TKey key, TValue fallback)
        {
            return this.keyToIndex.TryGetValue(key, out int index) ? this.items[index] : fallback;
        }

        public void AddOrFail(TValue item)
        {
            this.Add(item, DuplicateKeyHandler.Fail);
        }

        public void AddRange(IEnumerable<TValue> items, DuplicateKeyHandler duplicateHandler)
        {
            foreach (var item in Ensure.ArgNotNull(items, nameof(items)))
            {
                this.Add(item, duplicateHandler);
            }
        }

        private void Add(TValue item, DuplicateKeyHandler duplicateHandler)
        {
            var key = this.keySelector(item);
            if (!this.keyToIndex.TryGetValue(key, out int index))
            {
                this.keyToIndex.Add(key, this.items.Count);
                this.items.Add(item);
            }
            else if (duplicateHandler == DuplicateKeyHandler.Replace)
            {
                // The new item takes the old one's place, so the order stays as first added.
                this.items[index] = item;
            }
            else if (duplicateHandler == DuplicateKeyHandler.Fail)
            {
                throw new ArgumentException($"The key '{key}' is already in the list.");
            }
        }

        public IEnumerator<TValue> GetEnumerator() => this.items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }

    public static class OrderedDictionaryHelpers
    {
        public static void AddOrFail<TKey, TValue>(this OrderedDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (!Ensure.ArgNotNull(dictionary, nameof(dictionary)).TryAdd(key, value))
            {
                throw new ArgumentException($"The key '{key}' is already in the dictionary.");
            }
        }

        public static TValue ByKeyOrFallback<TKey, TValue>(this OrderedDictionary<TKey, TValue> dictionary, TKey key, TValue fallback)
        {
            return Ensure.ArgNotNull(dictionary, nameof(dictionary)).TryGetValue(key, out TValue value) ? value : fallback;
        }
    }
}
