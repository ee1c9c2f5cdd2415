using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace MitaNex.Mobile.Helpers
{
    // Allows ObservableCollection to use its own events to tell list box that
    // the entire list changed.

    public class RangeObservableCollection<T> : ObservableCollection<T> where T : IEquatable<T>
    {
        /// <summary>
        /// While true, change events are swallowed, so a batch raises one Reset at the end.
        /// </summary>
        private bool _suppressNotification;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification) base.OnCollectionChanged(e);
        }

        /// <summary>
        /// Makes bound views re-read the whole list.
        /// </summary>
        public void Reset()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void AddRange(IEnumerable<T> list)
        {
            ArgumentNullException.ThrowIfNull(list);

            _suppressNotification = true;

            foreach (var item in list)
            {
                Add(item);
            }
            _suppressNotification = false;
            // Reset is raised after the flag is cleared, otherwise it would be swallowed too.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void SetRange(IEnumerable<T> list)
        {
            ArgumentNullException.ThrowIfNull(list);
            _suppressNotification = true;
            this.ClearItems();
            foreach (var item in list)
            {
                Add(item);
            }
            _suppressNotification = false;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Brings the collection in line with list in place. It raises individual remove, insert,
        /// move and replace events so bound item instances stay where possible.
        /// </summary>
        public void MergeRange(IEnumerable<T> list)
        {
            ArgumentNullException.ThrowIfNull(list);

            // An empty collection has nothing to keep, so one batch Reset is used instead.
            if (this.Count == 0)
            {
                SetRange(list);
                return;
            }

            if (!list.Any())
            {
                //clear the collection if the new list is empty
                this.ClearItems();
                return;
            }

            //remove the items from the collection
            //to evaluate if they are not more in the collection
            for (var index = this.Count - 1; index >= 0; index--)
            {
                var resultItem = list.Where(i => i.Equals(this[index])).FirstOrDefault();
                if (resultItem == null)
                {
                    this.RemoveAt(index);
                }
            }

            //evaluates if the new list was using the same data (maybe changing the order)
            //to change only when is needed but maintaining the binding
            for (var index = 0; index < list.Count(); index++)
            {
                var resultItem = this.Where(i => i.Equals(list.ElementAt(index))).FirstOrDefault();
                if (resultItem == null)
                {
                    base.Insert(index, list.ElementAt(index));
                }
                else
                {
                    if (base.IndexOf(resultItem) != index)
                    {
                        Move(base.IndexOf(resultItem), index);
                    }

                    // An item that is equal but has a different hash code is replaced, so the hash
                    // marks content changes beyond equality.
                    if (resultItem.GetHashCode() != list.ElementAt(index).GetHashCode())
                    {
                        this.SetItem(index, list.ElementAt(index));
                    }
                }
            }
        }
    }
}
