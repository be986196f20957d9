/*
 * Passes a read-only list of items to event handlers.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Welneza.Rpc.Global.EventArgs
{
    public class ItemsEventArgs<T> : System.EventArgs
    {
        private readonly IList<T> _items;

        protected ItemsEventArgs()
        {
        }

        /// <summary>
        /// Keeps a read-only copy of the items.
        /// </summary>
        public ItemsEventArgs(IList<T> items)
        {
            // The copy shields handlers from later changes to the caller's list, and a null list
            // throws here.
            _items = new ReadOnlyCollection<T>(new List<T>(items));
        }

        public virtual IList<T> Items => _items;
    }
}
