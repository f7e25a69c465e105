using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// A binding list that can take a range and be sorted in place.
    /// </summary>
    public class SortableBindingList<T> : BindingList<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                Add(item);
            }
        }

        /// <summary>
        /// A stable sort with the comparison, raising one reset.
        /// </summary>
        public void Sort(Comparison<T> comparison)
        {
            var sorted = this.Select((item, index) => (item, index)).OrderBy(p => p.item, Comparer<T>.Create(comparison)).ThenBy(p => p.index).Select(p => p.item).ToList();
            RaiseListChangedEvents = false;
            ClearItems();
            foreach (var item in sorted)
            {
                Add(item);
            }

            RaiseListChangedEvents = true;
            ResetBindings();
        }
    }
}
