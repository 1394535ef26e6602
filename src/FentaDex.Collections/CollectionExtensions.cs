/*
 * Adds a lazy operator that keeps only the first item seen for each selected key, in source order.
 */
using System;
using System.Collections.Generic;

namespace FentaDex.Collections
{
    public static class Extensions
    {
        /// <summary>
        /// Because this is an iterator, the null checks run only when enumeration starts, not when
        /// DistinctBy is called.
        /// </summary>
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (keySelector == null)
            {
                throw new ArgumentNullException(nameof(keySelector));
            }

            // Keys use TKey's default equality, so keys "a", "b", "a" yield the first two items
            // only.
            var keys = new HashSet<TKey>();
            foreach (var i in source)
            {
                var k = keySelector(i);
                if (!keys.Contains(k))
                {
                    keys.Add(k);
                    yield return i;
                }
            }
        }
    }
}
