using System;
using System.Collections.Generic;
using System.Linq;

namespace Thorlabs.MotionControl.Tools.Common
{
    public static class LinqExtensions
    {
        /// <summary>
        /// Keeps the first item for each key, in first-seen key order.
        /// </summary>
        public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> items, Func<T,TKey> keySelector)
        {
            return items.GroupBy(keySelector).Select(x => x.First());
        }

        /// <summary>
        /// Determines whether an item is the last item in a list
        /// </summary>
        /// <typeparam name="T">The type the enumerable items are</typeparam>
        /// <param name="items">The enumeration</param>
        /// <param name="item">The item to test</param>
        /// <returns>true if the item is last item</returns>
        public static bool IsLast<T>(this IEnumerable<T> items, T item)
        {
            // A null last element, or an empty sequence, gives false. Item must not be null, or
            // Equals throws. The sequence is enumerated fully.
            T last = items.LastOrDefault();
            if (last == null)
            {
                return false;
            }

            // Use equals to compare unless this proves problematic
            // Alternative is reference equals?
            return item.Equals(last);
        }

        /// <summary>
        /// Determines whether an item is the first in a list
        /// </summary>
        /// <typeparam name="T">The type the enumerable items are</typeparam>
        /// <param name="items">The enumeration</param>
        /// <param name="item">The item to test</param>
        /// <returns>true if the item is first item</returns>
        public static bool IsFirst<T>(this IEnumerable<T> items, T item)
        {
            // A null first element, or an empty sequence, returns false.
            T first = items.FirstOrDefault();
            if (first == null)
            {
                return false;
            }

            // Use equals to compare unless this proves problematic
            // Alternative is reference equals?
            return item.Equals(first);
        }

        /// <summary>
        /// Determines whether an item is the first or last in a list
        /// </summary>
        /// <typeparam name="T">The type the enumerable items are</typeparam>
        /// <param name="items">The enumeration</param>
        /// <param name="item">The item to test</param>
        /// <returns>true if the item is first or last item</returns>
        public static bool IsFirstOrLast<T>(this IEnumerable<T> items, T item)
        {
            // This can enumerate items twice, so both checks need a sequence that repeats.
            return items.IsFirst(item) || items.IsLast(item);
        }
    }
}
