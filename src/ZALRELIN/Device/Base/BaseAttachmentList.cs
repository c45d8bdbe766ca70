using System;
using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Attachments of one message. They are read and written together with their message, so
    /// the list itself looks items up by record id and removes them through the attachment
    /// interface.
    /// </summary>
    public abstract class BaseAttachmentList<T, TI> : DataItemList<T, TI>
        where T : class, TI, ILocalAttachment, IAttachment
        where TI : class
    {
        private SyncState syncState;

        /// <summary>
        /// Whether the attachments match the store; the message loads set it when they fill the
        /// list.
        /// </summary>
        public SyncState SyncState
        {
            get { return syncState; }
            set { syncState = value; }
        }

        /// <summary>
        /// Sync methods the list supports; by default none beyond those of its message, with
        /// which the attachments are read and written.
        /// </summary>
        public virtual MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.None; }
        }

        /// <summary>
        /// What a sync can do with the list; by default the attachments can only be read (they
        /// are written, if at all, with their message).
        /// </summary>
        public virtual MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read; }
        }

        /// <summary>
        /// Task that loads the attachments. By default they are read together with their message
        /// (the thread load fills this list), so loading the list alone reads nothing more and the
        /// task reports success at once.
        /// </summary>
        public virtual AsyncTask GetLoadTask(MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(true, completed, userState);
        }

        /// <summary>
        /// Task that saves the changed attachments. By default attachments are written with their
        /// message, so the list's own save writes nothing and reports success at once.
        /// </summary>
        public virtual AsyncTask GetSaveTask(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            return new DummyAsyncTask(true, completed, userState);
        }

        /// <summary>
        /// The attachment whose record id equals the given id (an int, or anything that converts
        /// to one); null when none has it.
        /// </summary>
        public IAttachment Find(object id)
        {
            if (id == null)
            {
                return null;
            }
            int key;
            try
            {
                key = Convert.ToInt32(id);
            }
            catch (FormatException)
            {
                return null;
            }
            catch (InvalidCastException)
            {
                return null;
            }
            foreach (T item in this)
            {
                if (item.AttachmentRecord.id == key)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the attachment when it belongs to this list; false for any other object.
        /// </summary>
        public bool Remove(IAttachment item)
        {
            T attachment = item as T;
            if (attachment == null)
            {
                return false;
            }
            return base.Remove(attachment);
        }
    }
}
