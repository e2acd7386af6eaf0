using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PellaRen
{
    public class ObservableSet<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                this.Add(item);
            }
        }

        /// <summary>
        /// Add, Insert and AddRange all end up here, so a duplicate is dropped silently instead of
        /// throwing. AddRange therefore skips repeats, and Count can grow by less than the number
        /// of items passed.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            if (this.Contains(item))
            {
                return;
            }
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            // if index == position of existing value, it's fine to set it.
            var existing = IndexOf(item);
            // if not found, existing will be -1. so there must be no existing or it has to be at the same index
            if (existing >= 0 && existing != index)
            {
                throw new InvalidOperationException();
            }
            base.SetItem(index, item);
        }
    }
}
