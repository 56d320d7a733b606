/*
 * Adds or removes many items through the inner Items list, which raises nothing itself, then
 * signals the whole change once through Reset.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace ZENRORIX.Utils
{
    /// <summary>
    /// ObservableCollection whose range operations raise one notification each
    /// </summary>
    public class RealTimeDataCollection<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
                Items.Add(item);
            Reset();
        }

        public void RemoveRangeAt(int index, int count)
        {
            // Stops early at the end: with 5 items, RemoveRangeAt(3, 10) removes 2.
            for (int i = 0; i < count && index < Items.Count; i++)
                Items.RemoveAt(index);
            Reset();
        }

        private void Reset()
        {
            // Count and Item[] are announced first, then a Reset tells views to reread everything,
            // even when nothing was added or removed.
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
