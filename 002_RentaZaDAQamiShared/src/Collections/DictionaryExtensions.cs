using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace RentaZa.DAQami.Shared.Collections
{
    /// <summary>
    /// Extension methods for IDictionary instances.
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Merges a dictionary into another dictionary - strategy ThrowException.
        /// </summary>
        /// <typeparam name="TKey">The type of the key.</typeparam>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="thiz">The target dictionary.</param>
        /// <param name="other">The source dictionary.</param>
        public static void Merge<TKey, TValue>(this IDictionary<TKey, TValue> thiz, IDictionary<TKey, TValue> other)
        {
            thiz.Merge(other, DuplicateHandlingMode.ThrowException);
        }

        /// <summary>
        /// Merges a dictionary into another dictionary at a given strategy.
        /// </summary>
        /// <typeparam name="TKey">The type of the key.</typeparam>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="thiz">The target dictionary.</param>
        /// <param name="other">The source dictionary.</param>
        /// <param name="duplicateHandling">Duplicate handling mode</param>
        public static void Merge<TKey, TValue>(this IDictionary<TKey, TValue> thiz, IDictionary<TKey, TValue> other, DuplicateHandlingMode duplicateHandling)
        {
            // Entries are added one at a time. When a duplicate throws, the entries merged before
            // it stay in the target.
            foreach (var item in other)
            {
                if (thiz.ContainsKey(item.Key))
                {
                    switch (duplicateHandling)
                    {
                        // Despite its name, ReplaceSource writes the source value over the
                        // target's value.
                        case DuplicateHandlingMode.ReplaceSource: // overwrite
                            thiz[item.Key] = item.Value;
                            continue;
                        case DuplicateHandlingMode.ThrowException: // default
                            throw new ArgumentException("Duplicate key " + item.Key + " detected");
                        // Any mode besides the two named keeps the target's value and skips the
                        // source entry.
                        default: // ignore new item
                            continue;
                    }
                }
                thiz.Add(item);
            }
        }
    }
}
