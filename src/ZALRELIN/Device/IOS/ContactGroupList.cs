/*
 * Keeps the contact groups of a ContactManager. Load and Save do not run anything themselves: they
 * build tasks and queue them in the manager's transaction through AddTaskDelayCommit, then return
 * them unstarted. Load puts OnLoad in front of the caller's callback so that syncState is already
 * Synced or Syncfailed when the caller hears back. Save turns each changed group from GetChanges
 * into one ContactSaveTask inside a MultiAsyncTask. Groups are created bound to the manager, and
 * they can be found by name (ignoring case) or by Id.
 */
using System;
using ZALRELIN.Device.IOS.Contacts;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// 联系人分组集
    /// </summary>
	internal class ContactGroupList : DataItemList<ContactGroup, IContactGroup>,
                                      IContactGroupList
    {
        /// <summary>
        /// Gives access to the device and receives every queued load and save task.
        /// </summary>
        private ContactManager owner;
        private IOSDevice device;
        /// <summary>
        /// Also written by ContactList.OnLoad through SetSyncState after a contact load.
        /// </summary>
        private SyncState syncState;

		internal ContactGroupList(ContactManager owner)
		{
            this.owner = owner;
            // ContactManager assigns its device before it constructs this list, so owner.Device
            // already holds that device here.
            this.device = owner.Device;
        }

        public void MarkDirted()
        {
            this.syncState = SyncState.Unknown;
        }

		#region Load、Save

        [CLSCompliant(false)]
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // OnLoad runs before the caller's callback, so the caller sees the updated
            // group state.
            callback = new SyncCompletedHandler(this.OnLoad) + callback;
            // The load task receives the owner and the combined callback, so OnLoad fires when the
            // task completes.
            AsyncTask task = new GroupSyncLoadTask(owner, callback, userState);

            // The task goes into the transaction with the manager's BatchCount (50) and only runs
            // when that transaction is driven.
            this.owner.AddTaskDelayCommit(task);

            return task;
        }

        private void OnLoad(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Succeeded)
            {
                this.syncState = SyncState.Synced;
            }
            else
            {
                // Any result other than Succeeded counts as a failure.
                this.syncState = SyncState.Syncfailed;
            }
        }

        [CLSCompliant(false)]
        public IAsyncTask Save(SyncCompletedHandler allCompleted, object userState)
        {
            // No per-item callback is passed, so only allCompleted is notified.
            return this.Save(allCompleted, null, userState);
        }

        [CLSCompliant(false)]
        public IAsyncTask Save(
            SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            AsyncTask task = this.GetSaveTask(allCompleted, itemCompleted, userState);
            owner.AddTaskDelayCommit(task);
            return task;
        }

        public AsyncTask GetSaveTask(
            SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            // When there are no changes the MultiAsyncTask has no children. allCompleted is
            // attached to the whole batch and itemCompleted to each group's save.
            MultiAsyncTask multiTask = new MultiAsyncTask(allCompleted, userState);
            foreach (ContactGroup contactGroup in this.GetChanges())
            {
                multiTask.Add(new ContactSaveTask(
                    contactGroup, itemCompleted, userState));
            }

            return multiTask;
        }

		#endregion

		public IContactGroup Add()
		{
            // No Id is assigned here, unlike ContactList.Add, which gives each contact a random
            // Id.
            ContactGroup group = new ContactGroup(this.owner);
            base.Add(group);
            return group;
		}

		public IContactGroup Add(String name)
		{
			// The group joins the list before it is named, so a null name still leaves it in the
			// list.
			IContactGroup group = this.Add();
			group.Name = name;
			return group;
		}

        #region operander

        IContactGroup IContactGroupList.Find(string name)
        {
            return this.Find(name);
        }

        public ContactGroup Find(string name)
        {
            foreach (ContactGroup group in this)
            {
                // With duplicate names, the group earliest in list order is returned.
                if (String.Compare(group.Name, name, true) == 0)
                {
                    return group;
                }
            }

            return null;
        }

        IContactGroup IContactGroupList.Find(int id)
        {
            return this.Find(id);
        }

        public ContactGroup Find(int id)
        {
            foreach (ContactGroup group in this)
            {
                // The first group with a matching Id wins, and null means no match.
                if (group.Id == id)
                {
                    return group;
                }
            }
            return null;
        }

        #endregion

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
            // KnowModified is left out, unlike the contact list, which reports all three.
            get { return MobileSyncMethods.KnowAdded | MobileSyncMethods.KnowDeleted; }
        }

        [CLSCompliant(false)]
        public SyncState SyncState
        {
            get { return this.syncState; }
        }

        internal void SetSyncState(SyncState state)
        {
            // Called by ContactList.OnLoad so that the group state follows the result of the
            // contact load.
            this.syncState = state;
        }

        [CLSCompliant(false)]
        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Save | MobileSyncSupports.Load; }
        }
	}
}
