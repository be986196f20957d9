using System;
using System.Collections.Generic;
using System.Linq;

namespace Welneza.Common.Utility
{
    public static class CollectionUtils
    {
        /// <summary>
        /// Updates the destination items that match a source item, adds the source items that
        /// match none (as createItem makes them, else as they are) and, on a full sync, removes
        /// the destination items that match no source item (telling removedItem).
        /// </summary>
        public static void UpdateFrom<T>(IList<T> destination, IEnumerable<T> source, Func<T, T, bool> isMatch, Action<T, T> update,
            Func<T, T> createItem, Action<T> removedItem, bool fullSync)
        {
            var sourceItems = source.ToList();
            if (fullSync)
            {
                foreach (var item in destination.Where(d => !sourceItems.Any(s => isMatch(s, d))).ToList())
                {
                    destination.Remove(item);
                    removedItem?.Invoke(item);
                }
            }

            foreach (var sourceItem in sourceItems)
            {
                var match = destination.FirstOrDefault(d => isMatch(sourceItem, d));
                if (match != null)
                {
                    update(sourceItem, match);
                }
                else
                {
                    destination.Add(createItem != null ? createItem(sourceItem) : sourceItem);
                }
            }
        }
    }
}
