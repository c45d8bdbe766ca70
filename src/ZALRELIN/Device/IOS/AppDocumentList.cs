/*
 * Lists the apps whose documents can be browsed on an iOS device and loads that list from the
 * device; both Save overloads throw NotSupportedException. Load starts an AppDocLoadTask. When it
 * completes, OnLoad runs first and sets the list's sync state to Normal or Failed, and the
 * caller's handler runs after it.
 */
using System;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    internal class AppDocumentList : DataItemList<AppDocumentItem, IAppDocumentItem>, IAppDocumentList
    {
        private AppDocumentManager owner;
        private SyncState syncState;

        public AppDocumentList(AppDocumentManager owner)
        {
            this.owner = owner;
        }

        public IAppDocumentItem Add(string appId, string appName, string sandboxName)
        {
            // New items are not checked against existing app ids, so when ids repeat Find returns
            // the first one added.
            AppDocumentItem item = new AppDocumentItem(owner, appId, appName, sandboxName);
            this.Add(item);
            return item;
        }

        public IAppDocumentItem Find(string appId)
        {
            foreach (IAppDocumentItem item in this)
            {
                // Compares app ids with string equality; returns null when none matches.
                if (item.AppId == appId)
                {
                    return item;
                }
            }
            return null;
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 从设备加载App
        /// 
        /// </summary>
        /// <returns></returns>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = GetLoadTask(completed, userState);
            task.Start();
            return task;
        }

        public AsyncTask GetLoadTask(SyncCompletedHandler completed, object userState)
        {
            // Combining the delegates puts OnLoad first, so the sync state is already updated when
            // the caller's handler runs. A null caller handler leaves only OnLoad.
            return new AppDocLoadTask(owner, this.OnLoad + completed, userState);
        }

        void OnLoad(object sender, SyncCompletedEventArgs e)
        {
            if (e.IsSuccessCompleted)
            {
                syncState = SyncState.Normal;
            }
            else
            {
                syncState = SyncState.Failed;
            }

        }
        #region Implements IMobileListSync
        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                // SupportSyncMethods reports None, while SyncSupports below reports Load only.
                return MobileSyncMethods.None;
            }
        }

        public SyncState SyncState
        {
            get
            {
                return syncState;
            }
            set
            {
                syncState = value;
            }
        }
        #endregion

        #region IMobileSyncCapacitability Members


        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.Load;
            }
        }
        #endregion
    }
}
