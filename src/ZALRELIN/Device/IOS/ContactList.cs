/*
 * Keeps the contacts of a ContactManager. Loads and saves are turned into tasks and queued in the
 * manager's transaction, while GetLoadTask also hands an unstarted load task to the manager's load
 * worker. OnLoad runs before the caller's callback, records Synced or Syncfailed, and copies that
 * state to the group list, because the contact load also brings in group data. Save wraps each
 * changed contact in a ContactSaveTask inside one MultiAsyncTask. Lookups by phone number or email
 * scan from the end of the list and prefer contacts that are not recovered. Add gives each new
 * contact a random Id.
 */
using System;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Contacts;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
	/// 联系人管理
	/// </summary>
	internal class ContactList : DataItemList<Contact, IContact>,
	                             IContactList
	{
	    private ContactManager owner;
        private IOSDevice device;

        /// <summary>
        /// Internal, so ContactManager and other classes in the assembly can read or set it
        /// directly, besides SetSyncState.
        /// </summary>
        internal SyncState syncState;

        /// <summary>
        /// Static, so one value is shared by every ContactList and overwritten by each Add.
        /// </summary>
        private static int randomId;

		/// <summary>
		/// 初始化ContactList
		/// </summary>
        internal ContactList(ContactManager owner, IOSDevice device)
		{
            this.owner = owner;
			this.device = device;
        }

        public void MarkDirted()
        {
            this.syncState = SyncState.Unknown;
        }

        #region 加载

        [CLSCompliant(false)]
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            MobileSyncTask task = this.GetLoadTask(completed, userState);

            // Queued with BatchCount 50 and returned before it has run.
            this.owner.AddTaskDelayCommit(task);

            return task;
        }

        /// <summary>
        /// 获取加载联系人信息和通讯录分组信息
        /// </summary>
        /// <param name="completed">任务结束后调用的方法</param>
        /// <param name="userState">传递给completed调用的方法的用户自定义参数</param>
        public MobileSyncTask GetLoadTask(SyncCompletedHandler completed, object userState)
        {
            return new ContactSyncLoadTask(
                owner,
                OnLoad + completed,
                userState);
        }

        private void OnLoad(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Succeeded)
            {
                this.syncState = SyncState.Synced;
            }
            else
            {
                this.syncState = SyncState.Syncfailed;
            }
            // The group list gets the same state because group data arrives with this load.
            this.owner.Groups.SetSyncState(this.syncState);
        }

        #endregion

        #region 保存

        [CLSCompliant(false)]
        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            // The save runs without a per-item callback.
            return this.Save(callback, null, userState);
        }

        [CLSCompliant(false)]
        public IAsyncTask Save(
            SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            AsyncTask task = this.GetSaveTask(completed, itemCallback, userState);
            owner.AddTaskDelayCommit(task);
            return task;
        }

        public AsyncTask GetSaveTask(
            SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            // completed is attached to the whole batch. When there are no changes the batch is
            // empty.
            MultiAsyncTask multiTask = new MultiAsyncTask(completed, userState);
            foreach (Contact contact in GetChanges())
            {
                multiTask.Add(new ContactSaveTask(contact, itemCallback, userState));
            }
            return multiTask;
        }

        #endregion

        /// <summary>
        /// 按电话号码查找联系人，优先返回未恢复的联系人
        /// </summary>
        public IContact FindByNumber(string number)
        {
            IContact found = null;
            // ContactManager's load worker takes the same lock while it clears and reloads, so a
            // lookup waits for a reload to finish.
            lock (this.SyncRoot)
            {
                // The scan runs from the last contact back to the first, so among non-recovered
                // matches the one nearest the end wins.
                for (int i = this.Count - 1; i >= 0; i--)
                {
                    Contact contact = (Contact)this[i];
                    foreach (IContactNormalProperty phone in contact.PhoneNumbers)
                    {
                        if (PhoneNumberUtils.compare(phone.Value, number, false))
                        {
                            found = contact;
                            // A non-recovered match is returned at once. A recovered match is only
                            // remembered, and a later (lower-index) recovered match replaces it.
                            // For example, with recovered A at index 0 and recovered B at index 1,
                            // both matching, B is seen first, then A, so A is returned. If a
                            // non-recovered C at index 2 also matched, C would be returned
                            // straight away.
                            if (!IRecoveryDataItemHelper.IsRecovered(contact))
                            {
                                return contact;
                            }
                        }
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// 按电话号码或邮件地址查找联系人，优先返回未恢复的联系人
        /// </summary>
        public IContact FindByNumberOrEmail(string number)
        {
            IContact found = null;
            // The input is treated as either an email or a phone number, never both.
            // IOSUtils.IsEmail decides which field is searched.
            if (IOSUtils.IsEmail(number))
            {
                // This branch takes no lock on SyncRoot, unlike FindByNumber.
                for (int i = this.Count - 1; i >= 0; i--)
                {
                    Contact contact = (Contact)this[i];
                    foreach (IContactNormalProperty email in contact.Emails)
                    {
                        if (string.Equals(email.Value, number, StringComparison.InvariantCultureIgnoreCase))
                        {
                            found = contact;
                            if (!IRecoveryDataItemHelper.IsRecovered(contact))
                            {
                                return contact;
                            }
                        }
                    }
                }
            }
            else
            {
                for (int i = this.Count - 1; i >= 0; i--)
                {
                    Contact contact = (Contact)this[i];
                    foreach (IContactNormalProperty phone in contact.PhoneNumbers)
                    {
                        // Same preference rule as the email branch: the first non-recovered match
                        // from the end, otherwise the lowest-index recovered match.
                        if (PhoneNumberUtils.compare(phone.Value, number, false))
                        {
                            found = contact;
                            if (!IRecoveryDataItemHelper.IsRecovered(contact))
                            {
                                return contact;
                            }
                        }
                    }
                }
            }
            return found;
        }

        /// <summary>
		/// 新建联系人并加入列表
		/// </summary>
        /// <returns>新建的联系人</returns>
		public IContact Add()
		{
			Contact contact = new Contact(this.owner);
            // A new Random is seeded from a fresh Guid's hash. Next() yields a non-negative int
            // below Int32.MaxValue, which becomes the new contact's Id.
            randomId = new Random(Guid.NewGuid().GetHashCode()).Next();
            contact.Id = randomId;
			// Calls the base list's Add with the concrete Contact, not this parameterless
			// overload.
			Add(contact);
			return contact;
		}

		public IContact Add(String givenName, String middleName, String familyName)
		{
			IContact contact = Add();
			// Empty strings are stored as null, so Add("", "M", "Li") leaves GivenName null.
			if (string.IsNullOrEmpty(givenName))
				contact.GivenName = null;
			else
				contact.GivenName = givenName;
			if (string.IsNullOrEmpty(middleName))
				contact.MiddleName = null;
			else
				contact.MiddleName = middleName;
			if (string.IsNullOrEmpty(familyName))
				contact.FamilyName = null;
			else
				contact.FamilyName = familyName;

			return contact;
		}

		/// <summary>
        /// 所有者
		/// </summary>
		public ContactManager Owner
		{
            get { return this.owner; }
		}

        [CLSCompliant(false)]
        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                // Contacts also report modifications, which the group and account lists do not.
                return
                    MobileSyncMethods.KnowAdded |
                    MobileSyncMethods.KnowDeleted |
                    MobileSyncMethods.KnowModified;
            }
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
        public MobileSyncSupports SyncSupports
        {
            get
            {
                return
                    MobileSyncSupports.Save |
                    MobileSyncSupports.Load;
            }
        }

        #region IContactList 成员

        IContact IContactList.Find(int id)
        {
            return this.Find(id);
        }

        /// <summary>
        /// A linear scan that returns the first contact with this Id. Because Ids are random, two
        /// contacts could share one, and then the earlier one is found.
        /// </summary>
        public Contact Find(int id)
        {
            foreach (Contact contact in this)
            {
                if (contact.Id == id)
                {
                    return contact;
                }
            }
            return null;
        }

        #endregion
    }
}
