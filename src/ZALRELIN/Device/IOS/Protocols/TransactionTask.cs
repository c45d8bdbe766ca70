using System;
using System.Linq;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Class TransactionTask as a task of transaction of synchronization processing.
    /// </summary>
    internal class TransactionTask : SyncItemAsyncTask, ITransactionAsyncTask
    {
        object itemId = null;
        string itemClassName;

        /// <summary>
        /// Initializes a new instance of the <see cref="TransactionTask"/> class.
        /// </summary>
        /// <param name="itemId">The item id, cast to <see cref="string"/> when accessing <see cref="SyncId"/>.</param>
        /// <param name="dataItem">Data item which works transaction. </param>
        /// <param name="workCallback">Work call back.</param>
        /// <param name="completed">Completed event handler.</param>
        /// <param name="userState">User  state.</param>
        /// <param name="itemCompleted">Event handler of item completed.</param>
        public TransactionTask(object itemId, IDataItem dataItem, AsyncTaskWorkCallback workCallback, SyncCompletedHandler completed, object userState, SyncItemCompletedHandler itemCompleted)
            : base(workCallback, (object)null, completed, userState, itemCompleted, dataItem)
        {
            // The id is stored as given, with no null check and no conversion; SyncId converts it
            // each time it is read.
            this.itemId = itemId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TransactionTask"/> class.
        /// </summary>
        /// <param name="itemId">The item id, cast to <see cref="string"/> when accessing <see cref="SyncId"/>.</param>
        /// <param name="dataItem">Data item which works transaction. </param>
        /// <param name="workCallback">Work call back.</param>
        /// <param name="completed">Completed event handler.</param>
        /// <param name="userState">User  state.</param>
        /// <param name="itemCompleted">Event handler of item completed.</param>
        /// <param name="action">Sync action to perform on the data item.</param>
        public TransactionTask(object itemId, IDataItem dataItem, AsyncTaskWorkCallback workCallback, SyncCompletedHandler completed, object userState, SyncItemCompletedHandler itemCompleted, SyncItemAction action)
            : base(workCallback, (object)null, completed, userState, itemCompleted, action, dataItem)
        {
            this.itemId = itemId;
        }

        /// <summary>
        /// Gets the SyncId as a string returned from the <see cref="ItemId"/> property.
        /// </summary>
        public virtual string SyncId
        {
            get
            {
                // Convert.ToString returns an empty string for a null ItemId, so SyncId is never
                // null; any other object is converted through its own ToString.
                return System.Convert.ToString(ItemId);
            }
        }

        /// <summary>
        /// Gets or sets the item id.
        /// </summary>
        public object ItemId
        {
            get { return itemId; }
            // Changing the id after construction also changes SyncId, since SyncId is derived on
            // every read.
            set { itemId = value; }
        }

        public string ItemClassName
        {
            get { return this.itemClassName; }
            set { this.itemClassName = value; }
        }

        public bool WithCount
        {
            get
            {
                // Only UpdateWithCount counts; a plain update or any other action reports false,
                // and so does a task built without an action.
                return base.Action == SyncItemAction.UpdateWithCount;
            }
        }
    }

    /// <summary>
    /// A transaction whose data item is a media item, exposing it and its category through typed
    /// accessors.
    /// </summary>
    internal class BaseMediaTransactionTask : TransactionTask
    {
        public BaseMediaTransactionTask(object itemId, IMedia media, AsyncTaskWorkCallback workCallback, SyncCompletedHandler completed, object userState, SyncItemCompletedHandler itemCompleted, SyncItemAction action)
            : base(itemId, media, workCallback, completed, userState, itemCompleted, action)
        {
        }

        public IMedia Media
        {
            get
            {
                // DataItem is always the IMedia given to the constructor, which passes it to the
                // base as the data item, so this cast only fails if DataItem is replaced later
                // with a non-media item.
                return (IMedia)DataItem;
            }
        }

        public MediaCategoryType Category
        {
            get
            {
                // Reads through Media, so a null media item makes this throw
                // NullReferenceException rather than return a default category.
                return Media.Category;
            }
        }
    }
}
