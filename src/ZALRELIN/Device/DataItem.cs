namespace ZALRELIN.Device
{
    /// <summary>
    /// Base of an item kept in a DataItemList. It tracks its change state against the state last
    /// accepted, the way a DataRow does: a new item is Detached, joins a list as Added, turns
    /// Modified when changed and Deleted when deleted; AcceptChanges makes the current state the
    /// baseline (Unchanged, or Detached and out of the list after a delete).
    /// </summary>
    public abstract class DataItem : IDataItem
    {
        private DataItemState state = DataItemState.Detached;
        private int editLevel;
        internal DataItemListInternal list;

        /// <summary>
        /// The state against the last accepted state. An Unchanged item whose data differs from
        /// the accepted data reads as Modified.
        /// </summary>
        public DataItemState ItemState
        {
            get
            {
                if (state == DataItemState.Unchanged && IsDataChanged())
                {
                    return DataItemState.Modified;
                }
                return state;
            }
        }

        /// <summary>
        /// The item's record, for code that handles items of any record type; null for an item
        /// without a record.
        /// </summary>
        public object Record
        {
            get { return GetRecord(); }
        }

        /// <summary>
        /// True when the item holds a change to save (Added, Modified or Deleted).
        /// </summary>
        public bool HasChange
        {
            get
            {
                DataItemState s = ItemState;
                return s == DataItemState.Added || s == DataItemState.Modified || s == DataItemState.Deleted;
            }
        }

        /// <summary>
        /// True while the item is in a list and not deleted.
        /// </summary>
        public bool ItemExists
        {
            get
            {
                return state != DataItemState.Deleted && state != DataItemState.Detached;
            }
        }

        /// <summary>
        /// Marks an Unchanged item Modified. Other states are kept: an added item stays added.
        /// </summary>
        public void SetModified()
        {
            if (state == DataItemState.Unchanged)
            {
                state = DataItemState.Modified;
                OnItemChanged(DataItemAction.Modify);
            }
        }

        /// <summary>
        /// Deletes the item. A new item leaves its list at once (Detached); any other item turns
        /// Deleted and leaves the list when the delete is accepted.
        /// </summary>
        public void Delete()
        {
            if (state == DataItemState.Deleted || state == DataItemState.Detached)
            {
                return;
            }
            if (state == DataItemState.Added)
            {
                state = DataItemState.Detached;
                DataItemListInternal owner = list;
                if (owner != null)
                {
                    owner.DropItem(this);
                }
                OnItemChanged(DataItemAction.Delete, owner);
                return;
            }
            state = DataItemState.Deleted;
            OnItemChanged(DataItemAction.Delete);
        }

        /// <summary>
        /// Starts a group of edits; the item is marked modified once, by the matching EndEdit.
        /// </summary>
        public void BeginEdit()
        {
            editLevel++;
        }

        /// <summary>
        /// Ends a group of edits started by BeginEdit and marks an Unchanged item Modified.
        /// </summary>
        public void EndEdit()
        {
            if (editLevel > 0)
            {
                editLevel--;
            }
            if (editLevel == 0)
            {
                SetModified();
            }
        }

        /// <summary>
        /// Makes the current data and state the baseline: a deleted item leaves its list and
        /// becomes Detached; any other item becomes Unchanged.
        /// </summary>
        public virtual void AcceptChanges()
        {
            if (state == DataItemState.Deleted)
            {
                state = DataItemState.Detached;
                DataItemListInternal owner = list;
                if (owner != null)
                {
                    owner.DropItem(this);
                }
            }
            else
            {
                state = DataItemState.Unchanged;
            }
            editLevel = 0;
            OnAcceptData();
        }

        /// <summary>
        /// Goes back to the baseline: an added item leaves its list, a modified or deleted item
        /// gets its accepted data back and becomes Unchanged.
        /// </summary>
        public virtual void RejectChanges()
        {
            if (state == DataItemState.Added)
            {
                state = DataItemState.Detached;
                DataItemListInternal owner = list;
                if (owner != null)
                {
                    owner.DropItem(this);
                }
            }
            else if (state != DataItemState.Detached)
            {
                state = DataItemState.Unchanged;
                OnRejectData();
            }
            editLevel = 0;
        }

        /// <summary>
        /// Called after the state of the item changed; the base passes the change on to the list.
        /// Subclasses override it to carry a change to their children.
        /// </summary>
        protected virtual void OnItemChanged(DataItemAction action)
        {
            DataItemListInternal owner = list;
            if (owner != null)
            {
                owner.NotifyItemChanged(this, action);
            }
        }

        private void OnItemChanged(DataItemAction action, DataItemListInternal formerList)
        {
            // A new item that was deleted has already left its list; the list still hears of it.
            list = formerList;
            try
            {
                OnItemChanged(action);
            }
            finally
            {
                list = null;
            }
        }

        /// <summary>
        /// The record behind <see cref="Record"/>.
        /// </summary>
        protected virtual object GetRecord()
        {
            return null;
        }

        /// <summary>
        /// True when the item's data differs from the data last accepted.
        /// </summary>
        protected virtual bool IsDataChanged()
        {
            return false;
        }

        /// <summary>
        /// Takes the current data as the accepted data.
        /// </summary>
        protected virtual void OnAcceptData()
        {
        }

        /// <summary>
        /// Puts the accepted data back.
        /// </summary>
        protected virtual void OnRejectData()
        {
        }

        /// <summary>
        /// Joins a list. <paramref name="track"/> true marks a detached item Added and reports it;
        /// false joins silently, keeping an accepted state (a loaded item is accepted right after).
        /// </summary>
        internal void Attach(DataItemListInternal owner, bool track)
        {
            list = owner;
            if (track)
            {
                state = DataItemState.Added;
                OnItemChanged(DataItemAction.Add);
            }
            else if (state == DataItemState.Detached)
            {
                state = DataItemState.Added;
            }
        }

        /// <summary>
        /// Leaves the list as a Detached item, without a state change being recorded.
        /// </summary>
        internal void Detach()
        {
            list = null;
            state = DataItemState.Detached;
        }
    }
}
