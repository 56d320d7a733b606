/*
 * Hooks each item's PropertyChanged on insert and set and unhooks it on set, remove and clear, so
 * only items still held are reported.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace ZENRORIX.Utils
{
    /// <summary>
    /// ObservableCollection that also reports a property change of one of its items
    /// (as a Replace of that item)
    /// </summary>
    public class FullyObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            item.PropertyChanged += Item_PropertyChanged;
        }

        protected override void SetItem(int index, T item)
        {
            this[index].PropertyChanged -= Item_PropertyChanged;
            base.SetItem(index, item);
            item.PropertyChanged += Item_PropertyChanged;
        }

        protected override void RemoveItem(int index)
        {
            this[index].PropertyChanged -= Item_PropertyChanged;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            // Handlers must be removed before base.ClearItems, which empties the list this loop
            // walks.
            foreach (T item in this)
                item.PropertyChanged -= Item_PropertyChanged;
            base.ClearItems();
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IndexOf gives the first position: an item held twice is hooked twice, so one change
            // raises two Replace events, both at that first index; a sender no longer held gives
            // -1 and nothing is raised.
            int index = IndexOf((T)sender);
            if (index >= 0)
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, sender, sender, index));
        }
    }
}
