/*
 * LINQ-style helpers: a position search, loops that run an action for each item, and a comparison
 * that ignores order but counts occurrences.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Welneza.Common.Utility.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Index of the first item that matches, or -1.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            // Counts from 0 and stops at the first match, so for [x, y, z] with a predicate true
            // for y the result is 1; without a match the whole sequence is read.
            var index = 0;
            foreach (var item in source)
            {
                if (predicate(item))
                {
                    return index;
                }

                index++;
            }

            return -1;
        }

        public static void Each<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        public static void Each(this IEnumerable source, Action<object> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// The same items as often, in any order.
        /// </summary>
        public static bool ScrambledEquals<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            // Counts each distinct item by default equality, e.g. [a, a, b] gives a:2, b:1; each
            // item of the second sequence then uses up one count, so [a, b] against [a, a] fails
            // on the second a.
            var counts = first.GroupBy(i => i).ToDictionary(g => g.Key, g => g.Count());
            foreach (var item in second)
            {
                if (!counts.TryGetValue(item, out var count) || count == 0)
                {
                    return false;
                }

                counts[item] = count - 1;
            }

            return counts.Values.All(c => c == 0);
        }
    }
}
