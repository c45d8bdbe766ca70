/*
 * Keeps the contact accounts for an iOS device. Because the device has no real accounts, a load
 * replaces the whole list with one local mobile account whose Id is 0. Load builds its task
 * through GetLoadTask and starts it at once, while ContactManager's load worker runs the same
 * unstarted task inside its own progress. The worker also records the local account, marks the
 * list Synced and bumps syncVersion. New accounts cannot be added, and name lookup ignores case.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.IOS.Contacts;
using WUL.Localization;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
	/// 联系人账户集
	/// </summary>
	internal class ContactAccountList : List<IContactAccount>,
        IContactAccountList 
	{
        private IOSDevice device;
		/// <summary>
		/// Set to Synced by the load worker, reset to Unknown by MarkDirted, and overwritten by
		/// SetSyncState.
		/// </summary>
		private SyncState syncState;
        /// <summary>
        /// Goes up by one on every load, even when the result is the same. ContactManager adds it
        /// into its own SyncVersion.
        /// </summary>
        private int syncVersion;
        /// <summary>
        /// Stays null until the first load has run.
        /// </summary>
        private ContactAccount localAccount;

        /// <summary>
        /// 初始化联系人账户集
        /// </summary>
		internal ContactAccountList(IOSDevice device)
		{
            this.device = device;
        }

        /// <summary>
        /// Resets only the state. The list contents and syncVersion stay as they are.
        /// </summary>
        public void MarkDirted()
        {
            this.syncState = SyncState.Unknown;
        }

        #region Load、Save

        [CLSCompliant(false)]
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // Unlike groups and contacts, this load is not queued in the manager's transaction; it
            // starts right away.
            AsyncTask task = this.GetLoadTask(callback, userState);
            task.Start();
            return task;
        }

        [CLSCompliant(false)]
        internal AsyncTask GetLoadTask(
            SyncCompletedHandler callback, object userState)
        {
            // The task is returned unstarted, so a parent task can run it with ExecuteTask and
            // weight its progress.
            return new AsyncTask(
                "LoadAccount",
                this.OnLoadWorker,
                null,
                callback,
                userState);
        }

        private bool OnLoadWorker(AsyncTask task, object userState)
        {
            // Clearing first keeps repeated loads from piling up copies of the local account.
            this.Clear();

            // IOS没有账户概念
            ContactAccount account = new ContactAccount(
                0,
                "Local",
                ML.GetText("INF_PhoneAccount", "iDevice"),
                AccountKind.Mobile);
            this.Add(account);
            this.localAccount = account;
            this.syncState = SyncState.Synced;
            ++this.syncVersion;

            // Always reports success, since nothing here can fail.
            return true;
        }

        #endregion

        public IContactAccount Add()
        {
            throw new NotSupportedException();
        }

        public IContactAccount Add(string name)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 查找并返回联系人账号
        /// </summary>
        /// <param name="accountName">联系人账号名</param>
        /// <returns>查找到返回联系人账号，否则返回null</returns>
        public IContactAccount Find(string accountName)
        {
            foreach (IContactAccount account in this)
            {
                // The first case-insensitive match wins, so "local" finds the "Local" account.
                if (String.Compare(account.Name, accountName, true) == 0)
                {
                    return account;
                }
            }
            return null;
        }

        /// <summary>
        /// 本地账户
        /// </summary>
        public ContactAccount LocalAccount
        {
            get { return this.localAccount; }
        }

        [CLSCompliant(false)]
        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.KnowAdded | MobileSyncMethods.KnowDeleted; }
        }

        [CLSCompliant(false)]
        public SyncState SyncState
        {
            get { return this.syncState; }
        }

        internal void SetSyncState(SyncState state)
        {
            this.syncState = state;
        }

        [CLSCompliant(false)]
        public int SyncVersion
        {
            get { return this.syncVersion; }
        }

        [CLSCompliant(false)]
        public MobileSyncSupports SyncSupports
        {
            // Only Load is offered, which matches the Add overloads throwing
            // NotSupportedException.
            get { return MobileSyncSupports.Load; }
        }
    }
}
