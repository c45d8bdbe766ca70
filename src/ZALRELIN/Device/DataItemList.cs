using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Base of the managers' item lists. It keeps its items in order together with their change
    /// states, the way a DataTable keeps its rows: Add puts an item in as Added and reports it,
    /// Remove and Clear delete items (a deleted item stays listed until AcceptChanges drops it),
    /// and GetChanges returns what a save has to send. ListAdd and ListClear fill and empty the
    /// list while loading, without recording changes. An item that belongs to another list may be
    /// shown in this one too (a view): it keeps its list and state, this list's changes, accepts and
    /// deletes leave it alone, and taking it off only unlists it. The items are reached through
    /// <typeparamref name="TInterface"/>.
    /// </summary>
    public abstract class DataItemList<TItem, TInterface> : IList<TInterface>, ICollection, DataItemListInternal
        where TItem : class
    {
        private readonly List<TItem> items = new List<TItem>();
        private readonly object syncRoot = new object();
        private int syncVersion;

        /// <summary>
        /// Raised after an item was added, deleted or changed, or the list was cleared.
        /// </summary>
        public event DataItemChangeEventHandler ItemChanged;

        /// <summary>
        /// Lock this while reading or changing the list from more than one thread.
        /// </summary>
        public object SyncRoot
        {
            get { return syncRoot; }
        }

        /// <summary>
        /// All listed items, deleted ones included until their delete is accepted.
        /// </summary>
        public int Count
        {
            get
            {
                lock (syncRoot)
                {
                    return items.Count;
                }
            }
        }

        /// <summary>
        /// The listed items that are not deleted.
        /// </summary>
        public int ExitsCount
        {
            get
            {
                int count = 0;
                foreach (TItem item in Snapshot())
                {
                    DataItem dataItem = item as DataItem;
                    if (dataItem == null || dataItem.ItemState != DataItemState.Deleted)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// True when an item holds a change to save.
        /// </summary>
        public bool Modified
        {
            get
            {
                foreach (TItem item in Snapshot())
                {
                    DataItem dataItem = item as DataItem;
                    if (dataItem != null && dataItem.HasChange)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Counts up each time the list content is reloaded or saved.
        /// </summary>
        public int SyncVersion
        {
            get { return syncVersion; }
        }

        public void IncVersion()
        {
            Interlocked.Increment(ref syncVersion);
        }

        public TInterface this[int index]
        {
            get
            {
                lock (syncRoot)
                {
                    return (TInterface)(object)items[index];
                }
            }
            set
            {
                // The old item is deleted and the new one takes its place as an added item.
                TItem old;
                lock (syncRoot)
                {
                    old = items[index];
                }
                Insert(index, value);
                Delete(old);
            }
        }

        /// <summary>
        /// Adds an item as Added and reports it.
        /// </summary>
        public virtual void Add(TItem item)
        {
            InsertItem(-1, item, true);
        }

        public void Add(TInterface item)
        {
            Add(ToItem(item));
        }

        public void Insert(int index, TInterface item)
        {
            InsertItem(index, ToItem(item), true);
        }

        /// <summary>
        /// Puts a loaded item in without recording an addition or raising ItemChanged; the caller
        /// accepts the item afterwards.
        /// </summary>
        public void ListAdd(TItem item)
        {
            InsertItem(-1, item, false);
        }

        /// <summary>
        /// Empties the list without recording deletions.
        /// </summary>
        public void ListClear()
        {
            TItem[] old;
            lock (syncRoot)
            {
                old = items.ToArray();
                items.Clear();
            }
            foreach (TItem item in old)
            {
                DataItem dataItem = item as DataItem;
                if (dataItem != null && dataItem.list == this)
                {
                    dataItem.list = null;
                }
            }
        }

        /// <summary>
        /// Sorts the listed items in place.
        /// </summary>
        public void ListSort(Comparison<TItem> comparison)
        {
            lock (syncRoot)
            {
                items.Sort(comparison);
            }
        }

        /// <summary>
        /// Deletes the item; returns false when it is not in the list.
        /// </summary>
        public bool Remove(TInterface item)
        {
            TItem listed = (object)item as TItem;
            if (listed == null || !Contains(item))
            {
                return false;
            }
            Delete(listed);
            return true;
        }

        public void RemoveAt(int index)
        {
            TItem item;
            lock (syncRoot)
            {
                item = items[index];
            }
            Delete(item);
        }

        /// <summary>
        /// Deletes every item (each one is reported), then reports the list as Reset.
        /// </summary>
        public void Clear()
        {
            foreach (TItem item in Snapshot())
            {
                Delete(item);
            }
            OnItemChanged(new DataItemChangeEventArgs(DataItemAction.Reset, null));
        }

        public bool Contains(TInterface item)
        {
            return IndexOf(item) >= 0;
        }

        public int IndexOf(TInterface item)
        {
            TItem listed = (object)item as TItem;
            if (listed == null)
            {
                return -1;
            }
            lock (syncRoot)
            {
                return items.IndexOf(listed);
            }
        }

        public void CopyTo(TInterface[] array, int arrayIndex)
        {
            TItem[] all = Snapshot();
            for (int i = 0; i < all.Length; i++)
            {
                array[arrayIndex + i] = (TInterface)(object)all[i];
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// The items added, modified or deleted since the last accept, in list order.
        /// </summary>
        public TItem[] GetChanges()
        {
            List<TItem> changes = new List<TItem>();
            foreach (TItem item in Snapshot())
            {
                DataItem dataItem = item as DataItem;
                if (dataItem != null && dataItem.HasChange && !IsForeign(item))
                {
                    changes.Add(item);
                }
            }
            return changes.ToArray();
        }

        /// <summary>
        /// Accepts every item: deleted items leave the list, the rest become Unchanged.
        /// </summary>
        public void AcceptChanges()
        {
            foreach (TItem item in Snapshot())
            {
                DataItem dataItem = item as DataItem;
                if (dataItem != null && !IsForeign(item))
                {
                    DataItemState state = dataItem.ItemState;
                    dataItem.AcceptChanges();
                    if (state == DataItemState.Added || state == DataItemState.Modified || state == DataItemState.Deleted)
                    {
                        OnItemCommited(new DataItemCommitEventArgs(dataItem, state));
                    }
                }
            }
        }

        /// <summary>
        /// Called by AcceptChanges for every item whose change it accepted.
        /// </summary>
        protected virtual void OnItemCommited(DataItemCommitEventArgs e)
        {
        }

        /// <summary>
        /// Goes back to the last accepted content: added items leave, the others get their
        /// accepted data and state back.
        /// </summary>
        public void RejectChanges()
        {
            foreach (TItem item in Snapshot())
            {
                DataItem dataItem = item as DataItem;
                if (dataItem != null && !IsForeign(item))
                {
                    dataItem.RejectChanges();
                }
            }
        }

        /// <summary>
        /// Enumerates a copy taken when the enumeration starts, so the loop may change the list.
        /// A loop over the list itself gets the items; one over the interface gets them as
        /// <typeparamref name="TInterface"/>.
        /// </summary>
        public IEnumerator<TItem> GetEnumerator()
        {
            return ((IEnumerable<TItem>)Snapshot()).GetEnumerator();
        }

        IEnumerator<TInterface> IEnumerable<TInterface>.GetEnumerator()
        {
            foreach (TItem item in Snapshot())
            {
                yield return (TInterface)(object)item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)Snapshot()).CopyTo(array, index);
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        /// <summary>
        /// Called for every item that enters the list, by Add and by ListAdd alike.
        /// </summary>
        protected virtual void OnAddItem(TItem item)
        {
        }

        /// <summary>
        /// Raises ItemChanged.
        /// </summary>
        protected virtual void OnItemChanged(DataItemChangeEventArgs e)
        {
            DataItemChangeEventHandler handler = ItemChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        void DataItemListInternal.NotifyItemChanged(DataItem item, DataItemAction action)
        {
            OnItemChanged(new DataItemChangeEventArgs(action, item));
        }

        void DataItemListInternal.DropItem(DataItem item)
        {
            TItem listed = item as TItem;
            if (listed != null)
            {
                lock (syncRoot)
                {
                    items.Remove(listed);
                }
            }
            if (item.list == this)
            {
                item.list = null;
            }
        }

        private void InsertItem(int index, TItem item, bool track)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            lock (syncRoot)
            {
                if (index < 0)
                {
                    items.Add(item);
                }
                else
                {
                    items.Insert(index, item);
                }
            }
            OnAddItem(item);
            DataItem dataItem = item as DataItem;
            if (IsForeign(item))
            {
                // An item of another list is only shown here (a view such as the similar photos):
                // it keeps its list and its state.
            }
            else if (dataItem != null)
            {
                dataItem.Attach(this, track);
            }
            else if (track)
            {
                OnItemChanged(new DataItemChangeEventArgs(DataItemAction.Add, null));
            }
        }

        private void Delete(TItem item)
        {
            DataItem dataItem = item as DataItem;
            if (IsForeign(item))
            {
                // Taking an item of another list off this view leaves the item itself alone.
                lock (syncRoot)
                {
                    items.Remove(item);
                }
            }
            else if (dataItem != null)
            {
                dataItem.Delete();
            }
            else
            {
                lock (syncRoot)
                {
                    items.Remove(item);
                }
                OnItemChanged(new DataItemChangeEventArgs(DataItemAction.Delete, null));
            }
        }

        /// <summary>
        /// True for an item that belongs to another list and is only shown in this one.
        /// </summary>
        private bool IsForeign(TItem item)
        {
            DataItem dataItem = item as DataItem;
            return dataItem != null && dataItem.list != null && dataItem.list != this;
        }

        private static TItem ToItem(TInterface item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            TItem listed = (object)item as TItem;
            if (listed == null)
            {
                throw new ArgumentException("The item is not of the list's item type " + typeof(TItem).Name + ".", "item");
            }
            return listed;
        }

        private TItem[] Snapshot()
        {
            lock (syncRoot)
            {
                return items.ToArray();
            }
        }
    }
}
