/*
 * Collection of app document domains for the owner manager, with save and load entry points.
 * Saving wraps one domain save task that covers the whole list. Loading depends on the owner's
 * thread list: a load task is created only while that list is not Ready. Its completion sets this
 * list's own SyncState to Ready or Failed before the caller's handler runs.
 */
using System.Drawing.Imaging;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device.IOS.Medias;
using static ZALRELIN.Device.IOS.PlayableMedia;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;
using System.Management;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.WeChat;

namespace ZALRELIN.Device.IOS
{
    internal class WeChatAppDocDomainList : DataItemList<WeChatAppDocDomain, IAppDocumentDomain>,
        IAppDocumentDomainList
    {
        private WeChatManager owner;
        private SyncState syncState;

        public WeChatAppDocDomainList(WeChatManager owner)
        {
            this.owner = owner;

        }
        /// <summary>
        /// The name is set before the domain is added, so its cached paths derive from that name.
        /// </summary>
        public IAppDocumentDomain AddFile(string domain)
        {
            WeChatAppDocDomain ret = new WeChatAppDocDomain(owner);
            ret.DomainName = domain;
            Add(ret);
            return ret;
        }
        /// <summary>
        /// Returns the first domain whose name equals the argument by ordinal string equality, or
        /// null.
        /// </summary>
        public IAppDocumentDomain Find(string domainname)
        {
            foreach (IAppDocumentDomain item in this)
            {
                if (item.DomainName == domainname)
                {
                    return item;
                }
            }
            return null;
        }

        #region IMobileSync implementation

        /// <summary>
        /// Passes no per-item handler.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler callback, object userStat)
        {
            return Save(callback, null, userStat);
        }

        /// <summary>
        /// The task is handed to the owner for delayed commit rather than started here.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            AsyncTask task = GetSaveTask(completed, itemCallback, userState);

            this.owner.AddTaskDelayCommit(task);

            return task;
        }

        /// <summary>
        /// The all-completed handler goes to the outer MultiAsyncTask and the per-item handler goes
        /// to the inner save task, which processes every domain in this list.
        /// </summary>
        internal AsyncTask GetSaveTask(SyncCompletedHandler allCompleted, SyncItemCompletedHandler completed, object userState)
        {
            MultiAsyncTask task = new MultiAsyncTask(allCompleted, userState);
            task.Add(new SaveWeChatAppDomainTask(this,
                completed, userState));
            return task;
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = GetLoadTask(completed, userState);
            // GetLoadTask returns null when the thread list is already Ready, so nothing starts
            // and the caller gets null.
            if (task != null)
            {
                task.Start();
            }
            return task;
        }

        public AsyncTask GetLoadTask(SyncCompletedHandler completed, object userState)
        {
            if (owner.Threads.SyncState != SyncState.Ready)
            {
                // A combined delegate invokes its parts in order, so OnLoad updates syncState
                // before the caller's handler sees the result.
                var cb = new SyncCompletedHandler(OnLoad) + completed;
                AsyncTask task =
                    new LoadWeChatThreadListTask(owner.Threads, MobileResLoadWay.Normal, cb, userState);
                return task;
            }
            return null;
        }

        /// <summary>
        /// The only place syncState changes; until a load completes it keeps its default value.
        /// </summary>
        private void OnLoad(object sender, SyncCompletedEventArgs e)
        {
            if (e.IsSuccessCompleted)
            {
                syncState = SyncState.Ready;

            }
            else
            {
                syncState = SyncState.Failed;
            }
        }

        /// <summary>
        /// No sync methods are advertised, though saving to the database is listed as supported.
        /// </summary>
        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.None; }
        }

        public SyncState SyncState
        {
            get { return syncState; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.SaveToDatabase; }
        }
        #endregion

        public WeChatManager Owner
        {
            get { return owner; }
        }

    }
}
