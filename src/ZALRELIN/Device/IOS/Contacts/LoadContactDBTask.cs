/*
 * Loads contacts, groups and accounts from the device's contact database into the owning
 * ContactManager. OnWork locates the database files in the per-device backup folder and fetches
 * them through a GetUserDatabasesTask unless a recent copy exists. It then calls LoadContact and,
 * when loadWay includes DeviceCache, LoadDeletedContact, which runs a ContactDBRecoveryTask on the
 * same database. LoadContact holds the device communication lock and owner.Contacts.SyncRoot while
 * it rebuilds the lists, and in ADDED_ONLY mode it keeps existing entries the database no longer
 * returns. Progress gives 0.9 to the fetch and splits the rest between loading and recovery.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Contacts
{
    internal class LoadContactDBTask : AsyncTask
    {
        #region -- Constants --
        
        /// <summary>
        /// Fixed backup file names, turned into local paths through GetBackupFilePath in OnWork.
        /// </summary>
        private const string ADDRESS_DB_FILENAME = "31bb7ba8914766d4ba40d6dfb6113c8b614be442";
        private const string ACCOUNTS_DB_FILENAME = "943624fd13e27b800cc6d9ce1100c22356ee365c";
        private const string ADDRESS_IMAGE_DB_FILENAME = "cd6702cea29fe89cf280a76794405adb17f9a0ee";
        
        private const string SHM_EXTENSION = "-shm";
        private const string WAL_EXTENSION = "-wal";
        
        #endregion
        
        #region -- Fields --
        
        private ContactManager owner;
        
        /// <summary>
        /// Set in OnWork. The three paths below stay null until then, and the public properties
        /// expose them as they are.
        /// </summary>
        private string tempDir;
        
        private string addressDBPath;
        private string accountDBPath;
        private string addressImageDBPath;

        private SyncLoadKind loadKind;
        private MobileResLoadWay loadWay;
        private bool loadsmsAttachments;
        private ZALRELIN.Device.Base.SelectDataKind dataKind;
        private bool isBackupMode;

        #endregion
        
        #region -- Constructor --

        public LoadContactDBTask(ContactManager owner, SyncLoadKind loadKind, MobileResLoadWay loadWay, bool loadsmsAttachments, ZALRELIN.Device.Base.SelectDataKind dataKind, bool isBackupMode)
        {
            this.Name = "LoadContactDB";

            this.owner = owner;

            this.loadKind = loadKind;
            this.loadWay = loadWay;
            this.loadsmsAttachments = loadsmsAttachments;
            this.dataKind = dataKind;
            this.isBackupMode = isBackupMode;
        }
        
        #endregion
        
        #region -- Override methods --
        
        protected override bool OnWork(object workUserState)
        {
            bool bContinue = true;
            IOSDevice device = owner.Device;
            AMDevice amDevice = device.BaseDevice;
            
            // All paths sit under the default iOS backup folder, in a subfolder named after the
            // device UDID.
            tempDir = PathUtils.Combine(Configuration.BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, amDevice.UDID);
            addressDBPath = PathUtils.Combine(tempDir, owner.Device.BaseDevice.GetBackupFilePath(ADDRESS_DB_FILENAME));
            accountDBPath = PathUtils.Combine(tempDir, owner.Device.BaseDevice.GetBackupFilePath(ACCOUNTS_DB_FILENAME));
            addressImageDBPath = PathUtils.Combine(tempDir, owner.Device.BaseDevice.GetBackupFilePath(ADDRESS_IMAGE_DB_FILENAME));
            
            bool loaddb;
            bool isdownloaddb = false;
            FileInfo fi = new FileInfo(addressDBPath);
            // An existing non-empty database is fetched again only when it was written more than
            // 10 seconds before the parent task started; a newer file is used as is. Example: a
            // file written 5 seconds before the start is not earlier than start minus 10 seconds,
            // so loaddb is false. A file written a minute before gives true.
            if (fi.Exists && fi.Length > 0)
            {
                //Async write, when write, exists database, but doesn't complete backup, ignore it.
                loaddb = fi.LastWriteTime < (ParentTaskStartTime - TimeSpan.FromSeconds(10D));
            }
            else
            {
                // A missing or empty file always triggers the fetch.
                loaddb = true;
            }
            
            if (loaddb)
            {
                // Get contact database from device or cache.
                string localPath = PathUtils.Combine(IOSConfig.LocalTempPath, amDevice.UDID);
                // localPath under IOSConfig.LocalTempPath is passed to the fetch, while the file
                // checked afterwards is still the one at addressDBPath.
                GetUserDatabasesTask getTask = new GetUserDatabasesTask(device, AMDeviceResKey.AMDeviceCommunication, localPath, null, null);
                // The fetch's completion is forwarded to this task through OnAllCompleted.
                getTask.AllCompleted += OnAllCompleted;
                
                bContinue = ExecuteTask(getTask, 0.9D);
                // The fetch's attachment list is handed to SmsManager whether or not the fetch
                // succeeded.
                owner.Device.SmsManager.attachmentFiles = getTask.AttachmentFiles;
                
                // FileInfo caches its state, so Refresh is needed before Exists and Length reflect
                // the fetched file.
                fi.Refresh();
                isdownloaddb = true;
            }
            
            if (bContinue && fi.Exists && fi.Length > 0 && !IsCancelled)
            {
                owner.DBSize = fi.Length;
                
                // Holds back 0.1 of the remaining progress when more than 0.1 is left. Example:
                // RemainWeight 0.35 gives 0.25 to LoadContact, while 0.1 or less is passed on
                // whole.
                double weight = RemainWeight;
                if (weight > 0.1D)
                    weight -= 0.1D;
                
                bContinue = LoadContact(weight);

                // A failed load is retried once, only for a freshly fetched database and only when
                // WaitDone returns true.
                if (!bContinue && isdownloaddb)
                {
                    if (WaitDone())
                        bContinue = LoadContact(weight); 
                }
                
                // Bit test on the flags value. Recovery runs only when the DeviceCache bit is set,
                // and its result does not change the return value.
                if (((int)this.loadWay & (int)MobileResLoadWay.DeviceCache) == (int)MobileResLoadWay.DeviceCache)
                {
                    //Load deleted contact, need build database, it's time-wasting.
                    LoadDeletedContact(RemainWeight);
                }
            }

            return bContinue;
        }
        
        #endregion
        
        #region -- Private methods --

        /// <summary>
        /// Rebuilds owner.Accounts, owner.Groups and owner.Contacts from ContactDB. Returns false
        /// on cancellation or on any exception, which is logged. The device lock is released in
        /// finally, and using disposes the ContactDB on every exit, including the early returns
        /// inside the lock.
        /// </summary>
        private bool LoadContact(double weight)
        {
            bool bContinue = false;
            
            AMDevice device = owner.Device.BaseDevice;
            device.BeginLockRes(AMDeviceResKey.AMDeviceCommunication);
            
            try
            {
                lock (owner.Contacts.SyncRoot)
                {
                    if (IsCancelled)
                        return false;

                    using (ContactDB db = new ContactDB(this, owner, owner.Device.BaseDevice))
                    {
                        Dictionary<string, Contact> oldcontacts = new Dictionary<string, Contact>();
                        Dictionary<string, ContactGroup> oldgroups = new Dictionary<string, ContactGroup>();
                        // In ADDED_ONLY mode, current contacts and groups are saved by Key before
                        // the lists are cleared, so they can be matched against database rows and
                        // re-added. Items without a Key are not saved, so the clear drops them.
                        if (this.dataKind == ZALRELIN.Device.Base.SelectDataKind.ADDED_ONLY)
                        {
                            foreach (Contact item in owner.Contacts)
                            {
                                if (IsCancelled)
                                    return false;

                                if (!string.IsNullOrEmpty(item.Key))
                                {
                                    oldcontacts[item.Key] = item;
                                }
                            }

                            foreach (ContactGroup item in owner.Groups)
                            {
                                if (IsCancelled)
                                    return false;

                                if (!string.IsNullOrEmpty(item.Key))
                                {
                                    oldgroups[item.Key] = item;
                                }
                            }

                            owner.Contacts.ListClear();
                            owner.Groups.ListClear();
                            owner.Accounts.Clear();
                        }

                        if (IsCancelled)
                            return false;

                        // Accounts are appended to the list, which was cleared only in ADDED_ONLY
                        // mode.
                        List<ContactAccount> accounts = db.SelectAccounts(this.dataKind);
                        OnStepChanged(0d * weight);

                        foreach (ContactAccount item in accounts)
                        {
                            owner.Accounts.Add(item);
                        }
                        owner.Accounts.SetSyncState(SyncState.Loaded);
                        OnStepChanged(0d * weight);
                        
                        List<ContactGroup> groups = db.SelectGroups(this.dataKind);
                        OnStepChanged(0d * weight);
                        
                        foreach (ContactGroup item in groups)
                        {
                            if (IsCancelled)
                                return false;
                            bool bAdd = true;
                            // A matched Key is removed from oldgroups so it is not re-added below.
                            // A StoreType 0 group whose Key was not saved is skipped unless
                            // isBackupMode is set. Example: a saved Key "g1" is removed and the
                            // database copy is added, while an unsaved Key "g2" with StoreType 0
                            // is dropped.
                            if (this.dataKind == ZALRELIN.Device.Base.SelectDataKind.ADDED_ONLY)
                            {
                                if (!string.IsNullOrEmpty(item.Key))
                                {
                                    //remove old one
                                    bool removebool = oldgroups.Remove(item.Key);
                                    if (this.isBackupMode)
                                        removebool = true;

                                    if (item.StoreType == 0 && !removebool)
                                    {
                                        bAdd = false;
                                    }
                                }
                            }
                            if (bAdd)
                            {
                                owner.Groups.ListAdd(item);
                                item.AcceptChanges();
                            }
                        }
                        // Saved groups that the database did not return are put back.
                        if (!IsCancelled && this.dataKind == ZALRELIN.Device.Base.SelectDataKind.ADDED_ONLY)
                        {
                            foreach (ContactGroup item in oldgroups.Values)
                            {
                                if (IsCancelled)
                                    return false;
                                owner.Groups.ListAdd(item);
                                item.AcceptChanges();
                            }
                        }
                        OnStepChanged(0d * weight);

                        // Contacts follow the same keep-or-skip rule as groups, and GetContacts
                        // receives one sixth of the weight for its own progress.
                        foreach (Contact item in db.GetContacts(this, this.dataKind, weight / 6d))
                        {
                            if (IsCancelled)
                                return false;
                            bool bAdd = true;
                            if (this.dataKind == ZALRELIN.Device.Base.SelectDataKind.ADDED_ONLY)
                            {
                                if (!string.IsNullOrEmpty(item.Key))
                                {
                                    //remove old one
                                    bool removebool = oldcontacts.Remove(item.Key);
                                    if (this.isBackupMode)
                                        removebool = true;

                                    if (item.StoreType == 0 && !removebool)
                                    {
                                        bAdd = false;
                                    }
                                }
                            }
                            if (bAdd)
                            {
                                owner.Contacts.ListAdd(item);
                                item.AcceptChanges();
                            }
                        }
                        if (!IsCancelled && this.dataKind == ZALRELIN.Device.Base.SelectDataKind.ADDED_ONLY)
                        {
                            foreach (Contact item in oldcontacts.Values)
                            {
                                if (IsCancelled)
                                    return false;
                                owner.Contacts.ListAdd(item);
                                item.AcceptChanges();
                            }
                        }
                    }
                    // The sync states are set to Loaded only when the run was not cancelled.
                    if (!IsCancelled)
                    {
                        owner.Groups.SetSyncState(SyncState.Loaded);
                        owner.Contacts.SetSyncState(SyncState.Loaded);
                    }
                    OnStepChanged(0d * weight);

                    bContinue = true;
                }
            }
            catch (Exception ex)
            {
                bContinue = false;
                Loger.Write(ex);
            }
            finally
            {
                device.EndLockRes(AMDeviceResKey.AMDeviceCommunication);
            }

            return bContinue;
        }

        /// <summary>
        /// Copies the account database into the address database's folder under its own file name,
        /// overwriting any copy already there. A copy error is logged and recovery still runs. The
        /// recovery task then scans the address database's folder with the given weight.
        /// </summary>
        private bool LoadDeletedContact(double weight)
        {
            try
            {
                string walDBPath = Path.Combine(Path.GetDirectoryName(addressDBPath), Path.GetFileName(accountDBPath));
                if (File.Exists(accountDBPath))
                {
                    File.Copy(accountDBPath, walDBPath, true);
                }
            }
            catch (Exception ex)
            {
                Loger.Error(ex);
            }
            return ExecuteTask(new ContactDBRecoveryTask(owner, addressDBPath), weight);
        }

        #endregion
        
        #region -- Event handlers --
        
        /// <summary>
        /// Finishes this task with the child's success flag unless this task has already completed.
        /// </summary>
        private void OnAllCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (!IsCompleted)
            {
                FireCompleted(e.IsSuccessCompleted);
            }
        }

        #endregion
        
        #region -- Properties --
        
        public string AddressDBPath
        {
            get { return addressDBPath; }
        }
        
        public string AddressImageDBPath
        {
            get { return addressImageDBPath; }
        }
        
        public string AccountDBPath
        {
            get { return accountDBPath; }
        }

        #endregion
    }
}
