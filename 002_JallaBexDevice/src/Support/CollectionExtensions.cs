using System;
using System.Collections.Generic;

namespace JallaBex.Support
{
    /// <summary>
    /// Helpers for sequences and dictionaries.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Runs the action for each item in order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        /// <summary>
        /// Stores the value under the key and hands the value it replaces, if any, to onReplaced.
        /// </summary>
        public static void Put<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value, Action<TValue> onReplaced)
        {
            TValue oldValue;
            bool replaced = dictionary.TryGetValue(key, out oldValue);

            dictionary[key] = value;

            if (replaced && onReplaced != null)
                onReplaced(oldValue);
        }
    }
}
