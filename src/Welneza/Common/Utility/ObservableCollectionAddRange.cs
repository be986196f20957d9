using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Welneza.Common.Utility
{
   public class ObservableCollectionAddRange<T> : ObservableCollection<T>
   {
      public void AddRange(IEnumerable<T> itemsToAdd)
      {
         // Throws if called from a CollectionChanged handler while more than one handler is
         // attached.
         CheckReentrancy();

         // We suppress the NotifyCollectionChangedEventType.Add events and only raise one NotifyCollectionChangedEventType.Reset event when we are done.
         foreach (var item in itemsToAdd)
         {
            // Adding to Items bypasses InsertItem, so no per-item events are raised.
            Items.Add(item);
         }

         // Reset is raised even when nothing was added, and listeners must reload the whole list.
         OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
         OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
         OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
      }

      public void RemoveRange(IEnumerable<T> itemsToRemove)
      {
         CheckReentrancy();

         // We suppress the NotifyCollectionChangedEventType.Remove events and only raise one NotifyCollectionChangedEventType.Reset event when we are done.
         foreach (var item in itemsToRemove)
         {
            // Removes only the first equal occurrence. Items not in the list are skipped.
            Items.Remove(item);
         }

         OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
         OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
         OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
      }
   }
}
