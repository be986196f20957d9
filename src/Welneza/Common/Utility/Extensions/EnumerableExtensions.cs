using System;
using System.Collections.Generic;

namespace Welneza.Common.Utility.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Index of the first item that matches, or -1.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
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
    }
}
