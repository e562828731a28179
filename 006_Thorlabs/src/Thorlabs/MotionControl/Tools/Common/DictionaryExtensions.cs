/*
 * Extension helpers for dictionaries: merging several into a new one, reading a value with a
 * fallback default, converting stored values to another type through that type's static Parse
 * found by reflection, comparing contents, and replacing entries. A missing key or a failed parse
 * gives back the caller's default instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Thorlabs.MotionControl.Tools.Common
{
    public static class DictionaryExtensions
    {
        public static T MergeLeft<T, K, V>(this T me, params IDictionary<K, V>[] others)
         where T : IDictionary<K, V>, new()
        {
            // The result is a fresh T, so neither me nor any of others is changed. Sources are
            // copied in order with me first, so a later one wins a shared key: merging {a:1, b:2}
            // with {b:3} gives {a:1, b:3}.
            T newMap = new T();
            foreach (IDictionary<K, V> src in
                (new List<IDictionary<K, V>> { me }).Concat(others))
            {
                // ^-- echk. Not quite there type-system.
                foreach (KeyValuePair<K, V> p in src)
                {
                    newMap[p.Key] = p.Value;
                }
            }
            return newMap;
        }

        public static T GetValue<K, V, T>(this Dictionary<K, V> dictionary, K key, T defaultValue)
        {
            if (!dictionary.ContainsKey(key))
            {
                return defaultValue;
            }

            // Parse is looked up on T at run time. If T has none, or the call throws (bad text, or
            // a stored value that is not a string), defaultValue is returned. For example,
            // {"Speed":"2.5"} read with default 0.0 gives double.Parse("2.5").
            var mi = typeof (T).GetMethod("Parse", new[] { typeof(string)});

            if (mi != null)
            {
                try
                {
                    return (T)mi.Invoke(null, new object[] { dictionary[key] });
                }
                catch (Exception)
                {
                    
                }
            }

            return defaultValue;
        }

        public static T GetValue<K, V, T>(this Dictionary<K, V> dictionary, K key, T defaultValue, CultureInfo culture)
        {
            if (!dictionary.ContainsKey(key))
            {
                return defaultValue;
            }

            // Works like the overload above, but it binds a Parse that takes a string and a
            // CultureInfo, and it passes the given culture to that call.
            var mi = typeof(T).GetMethod("Parse", new[] { typeof(string), typeof(CultureInfo) });

            if (mi != null)
            {
                try
                {
                    return (T)mi.Invoke(null, new object[] { dictionary[key], culture });
                }
                catch (Exception)
                {

                }
            }

            return defaultValue;
        }

        public static string GetValue<K>(this Dictionary<K, string> dictionary, K key, string defaultValue)
        {
            if (!dictionary.ContainsKey(key))
            {
                return defaultValue;
            }

            return dictionary[key];
        }

        /// <summary>
        /// Determines whether two Dictionaries have identical values.
        /// </summary>
        /// <typeparam name="TValue">The type of the values in the dictionary.</typeparam>
        /// <param name="first">The first dictionary.</param>
        /// <param name="second">The second dictionary.</param>
        /// <param name="valueComparer">Comparer used to compare values. 
        /// If null, the default comparer for the type being compared is used.</param>
        /// <returns>true if the dictionaries are equal; otherwise, false.</returns>
        public static bool DictionaryEqual<TKey, TValue>(this IDictionary<TKey, TValue> first, IDictionary<TKey, TValue> second, IEqualityComparer<TValue> valueComparer)
        {
            // Two nulls are reference-equal, so they count as equal before the null check rejects
            // a single null.
            if (ReferenceEquals(first, second))
            {
                return true;
            }

            if ((first == null) || (second == null))
            {
                return false;
            }

            // When the counts match, finding every key of first in second is enough to show that
            // both hold the same keys, so one pass suffices.
            if (first.Count != second.Count)
            {
                return false;
            }

            valueComparer = valueComparer ?? EqualityComparer<TValue>.Default;

            foreach (KeyValuePair<TKey, TValue> kvp in first)
            {
                TValue secondValue;
                if (!second.TryGetValue(kvp.Key, out secondValue))
                {
                    return false;
                }

                if (!valueComparer.Equals(kvp.Value, secondValue))
                {
                    return false;
                }
            }
            return true;
        }

        public static void AddOrReplace<K, V>(this Dictionary<K, V> dictionary, K key, V value)
        {
            // Remove does not throw when the key is absent, so this both inserts new keys and
            // replaces existing ones.
            dictionary.Remove(key);
            dictionary.Add(key, value);
        }
    }
}
