using System;
using System.Collections.ObjectModel;

namespace Common
{
    /// <summary>
    /// Observable collection kept sorted by its items' IComparable, that ignores an item equal to one it holds
    /// </summary>
    public class CObservableSortedSet<T> : ObservableCollection<T> where T : IComparable
    {
        protected override void InsertItem(int index, T item)
        {
            if (Contains(item))
            {
                return;
            }
            index = 0;
            while (index < Count && item.CompareTo(this[index]) > 0)
            {
                index++;
            }
            base.InsertItem(index, item);
        }
    }
}
