/*
 * Loads Kik data from an iOS device backup into in-memory thread, message and attachment lists.
 * LoadKikDBTask is the shared first step. It fetches the Kik backup files, reads the last-used
 * account from two plists and locates that account's SQLite file. LoadKikThreadListTask,
 * LoadKikStatTask and LoadKikAttachmentListTask each run it as a sub-task, then open KikDB and
 * build KikThread, KikMsgItem and KikAttachment objects. On iOS below 12, KikDBRecoveryTask can
 * also merge carved records into the thread list. Every database read is wrapped in
 * BeginLockRes/EndLockRes on the Kik resource, with the release in a finally block, and the two
 * list loaders rebuild their lists while holding the thread list's SyncRoot.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ZALRELIN.Device.Base;
using System.IO;
using ZALRELIN.Device.Recovery;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Common;
using ZALRELIN.Conversion.Kik;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Kik
{
    /// <summary>
    /// Locates the Kik database of the last-used account, fills owner.Account from the backup
    /// plists, and exposes the resolved paths through RootPath, DBPath and AccountKeyId.
    /// </summary>
    internal sealed class LoadKikDBTask : AsyncTask
    {
        /// <summary>
        /// Names passed to GetFullBackupFilePath: the group plist holds the per-account fields and
        /// the app plist holds lastUsedUsername.
        /// </summary>
        private const string GroupKikPlistName = "43b56e105817676afa778cf3bf17bb611d02c728";
        private const string KikPlistName = "2210c77048cee3a939ad5f281f4754e7caafea9e";
        private const string KikDBName = "kik.sqlite";
        private KikManager owner;
        private AMDevice basedevice;
        private string appRootPath;
        private string dbPath;
        /// <summary>
        /// appRootPath, dbPath and accountKeyId are filled while OnWork runs and are read through
        /// the properties once the task has finished.
        /// </summary>
        private string accountKeyId;

        public LoadKikDBTask(KikManager owner, SyncCompletedHandler completed, object userstate)
            : base(completed, userstate)
        {
            this.owner = owner;
            basedevice = owner.Device.BaseDevice;
        }

        /// <summary>
        /// Copies the Kik backup files into a per-UDID temp folder through GetUserDatabasesTask,
        /// using the full weight, and resolves the database path only if that fetch succeeds;
        /// either failure gives false.
        /// </summary>
        protected override bool OnWork(object userstate)
        {
            bool ret = false;
            lock (owner.Threads.SyncRoot)
            {
                IOSDevice phone = owner.Device;

                // RootPath must be set before GetKikDbPath, because every backup file path is
                // built from it.
                appRootPath = phone.BackupInfo.FullName;

                string temppath = PathUtils.Combine(IOSConfig.LocalTempPath, basedevice.UDID);
                var task = new GetUserDatabasesTask(owner.Device, AMDeviceResKey.Kik, temppath, null, null);
                if (ExecuteTask(task, null, TaskStep.Fetch, 1.0))
                {
                    ret = GetKikDbPath();
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds the path from the group domain plus
        /// cores/private/&lt;accountKeyId&gt;/kik.sqlite. A file shorter than 1024 bytes is treated
        /// like a missing one, so DBPath can already be set when false is returned.
        /// </summary>
        private bool GetKikDbPath()
        {
            if (GetKikAccount(basedevice.GetFullBackupFilePath(RootPath, GroupKikPlistName),
                              basedevice.GetFullBackupFilePath(RootPath, KikPlistName),
                              out accountKeyId))
            {
                string relativepath = UnixPath.Combine("cores", "private", accountKeyId, KikDBName);
                dbPath = basedevice.GetFullBackupFilePath(RootPath, "AppDomainGroup-group.com.kik.chat", relativepath);
                FileInfo fi = new FileInfo(dbPath);
                if (fi.Exists && fi.Length >= 1024)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes into the shared owner.Account. UserName is set as soon as the app plist yields a
        /// name, even if the group plist lookup then fails. Example: if TryFindKey returns
        /// "x:username", kikKey becomes "x", and the fields are read from "x:email",
        /// "x:phoneNumber", "x:firstName", "x:lastName" and "x:loginTime".
        /// </summary>
        private bool GetKikAccount(string groupkikplist, string kikplist, out string kikKey)
        {
            bool ret = false;
            kikKey = String.Empty;

            string lastUsedUserName = GetLastUsedUsername(kikplist);
            if (!String.IsNullOrEmpty(lastUsedUserName))
            {
                var account = owner.Account;
                account.UserName = lastUsedUserName;

                NSDictionary root = NSDictionary.FromFile(groupkikplist);
                if (root != null)
                {
                    string keysuffix;
                    if (root.TryFindKey(lastUsedUserName, out keysuffix))
                    {
                        kikKey = keysuffix.RemoveEnd(":username");
                        if (!String.IsNullOrEmpty(kikKey))
                        {
                            account.Email = root.TryGetString(kikKey + ":email");

                            account.PhoneNumber = root.TryGetString(kikKey + ":phoneNumber");

                            account.FirstName = root.TryGetString(kikKey + ":firstName");

                            account.LastName = root.TryGetString(kikKey + ":lastName");

                            // A missing loginTime is read as 0 before DateTimeFrom1970 converts
                            // it.
                            double timestamp = root.TryGetValue(kikKey + ":loginTime", 0d);
                            account.LoginTime = DateTimeUtils.DateTimeFrom1970(timestamp);
                            ret = true;
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns an empty string when the plist file is absent or cannot be parsed, and
        /// GetKikAccount then fails.
        /// </summary>
        private string GetLastUsedUsername(string filepath)
        {
            string ret = String.Empty;
            if (File.Exists(filepath))
            {
                NSDictionary root = NSDictionary.FromFile(filepath);
                if (root != null)
                {
                    ret = root.TryGetString("lastUsedUsername");
                }
            }
            return ret;
        }

        public string AccountKeyId { get { return accountKeyId; } }

        public string DBPath { get { return dbPath; } }

        public string RootPath { get { return appRootPath; } }
    }

    /// <summary>
    /// Rebuilds a KikThreadList. It clears the list, loads every chat with its messages and
    /// attachments, and can add carved records afterwards.
    /// </summary>
    internal class LoadKikThreadListTask : AsyncTask
    {
        private KikThreadList owner;
        private MobileResLoadWay loadWay;
        private Dictionary<Int32, SmsContactName> memberlist;

        public LoadKikThreadListTask(KikThreadList owner, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userstate)
            : base(completed, userstate)
        {
            this.owner = owner;
            this.loadWay = loadWay;
            memberlist = new Dictionary<int, SmsContactName>();
        }

        protected override bool OnWork(object userstate)
        {
            // The list is marked in progress before the lock is taken. If another load finishes
            // while this one waits, the state reads InSync inside the lock and the current list is
            // kept.
            owner.SyncState = SyncState.SyncProcess;
            bool ret = false;

            IOSDevice phone = owner.Owner.Device;
            AMDevice baseDevice = phone.BaseDevice;

            lock (phone.KikManager.Threads.SyncRoot)
            {
                if (owner.SyncState == SyncState.InSync)
                    return true;

                owner.ListClear();

                LoadKikDBTask loadDB = new LoadKikDBTask(owner.Owner, null, null);
                // Each weight is measured from whatever RemainWeight is left at that moment.
                // Locating the database gets RemainWeight - 0.2, reading it gets RemainWeight -
                // 0.1, and recovery takes the rest.
                if (ExecuteTask(loadDB, null, TaskStep.Fetch, RemainWeight - 0.2))
                {
                    ret = LoadKik(baseDevice, RemainWeight - 0.1);
                    // Carving runs only when ReadPast is requested and the device's iOS major
                    // version is below 12. Its result does not change ret.
                    if (loadWay.IsInclude(MobileResLoadWay.ReadPast) && phone.DeviceInfo.OSVersionCode.Major < 12)
                    {
                        LoadDeleted(loadDB.RootPath, RemainWeight);
                    }
                }

                // InSync lets later loads return early. None lets the next load try again.
                if (ret)
                    owner.SyncState = SyncState.InSync;
                else
                    owner.SyncState = SyncState.None;
            }


            return ret ? base.OnWork(workUserState) : false;
        }

        /// <summary>
        /// Sets the stat count from GetMsgCount before any threads are read. Returns false without
        /// filling the list when the database is absent or GetThreads yields null, and the finally
        /// still releases the resource lock.
        /// </summary>
        private bool LoadKik(AMDevice baseDevice, double stepWeight)
        {
            bool ret = false;
            baseDevice.BeginLockRes(AMDeviceResKey.Kik);
            try
            {
                using (var db = new KikDB(owner.Owner.Device.BackupInfo, false))
                {
                    if (db.Exists)
                    {
                        int chatcount = db.GetChatCount();
                        int itemcount = db.GetMsgCount();
                        StatItem stat = owner.StatItem;
                        stat.Count = itemcount;
                        stat.IsDirtied = false;
                        OnStepChanged(0.05 * stepWeight);

                        var chats = db.GetThreads();
                        if (chats == null)
                            return false;

                        OnStepChanged(0.05 * stepWeight);
                        // The two 0.05 reports above used 0.1 of the step. The rest is split
                        // evenly over one report per chat after its messages are fetched, one per
                        // message, and one per chat after it is added. Example: stepWeight 0.5
                        // leaves 0.4, and with 2 chats and 6 messages each report is 0.4 / (6 +
                        // 2*2) = 0.04, ten reports in all.
                        stepWeight -= 0.1;

                        double itemsWeight = stepWeight / (itemcount + chatcount * 2);
                        int currentItem = 0;
                        foreach (BaseKikChatRecord record in chats)
                        {
                            var thread = new KikThread(owner.Owner, record);
                            var messages = db.GetItems(thread);
                            OnStepChanged(itemsWeight);

                            int msgCount = 0;
                            foreach (BaseKikMessageRecord tr in messages)
                            {
                                // Attachments are added to the message and accepted before the
                                // message is added to its thread. The thread is added to the list
                                // last.
                                KikMsgItem item = new KikMsgItem(thread, tr);
                                foreach (BaseKikMsgAttachmentRecord attach in db.GetAttachments(item))
                                {
                                    var at = new KikAttachment(item, attach);
                                    item.Attachments.ListAdd(at);
                                    at.AcceptChanges();
                                }
                                thread.Items.ListAdd(item);
                                item.AcceptChanges();
                                OnStepChanged(itemsWeight);
                                msgCount++;
                            }

                            owner.ListAdd(thread);
                            thread.AcceptChanges();
                            // The thread's message list was filled just above, so it is marked
                            // InSync here.
                            thread.Items.SyncState = SyncState.InSync;

                            currentItem += msgCount;
                            OnStepChanged(itemsWeight);
                        }
                        ret = true;
                    }
                }
            }
            finally
            {
                baseDevice.EndLockRes(AMDeviceResKey.Kik);
            }
            return ret;
        }

        /// <summary>
        /// Runs the recovery scan as a sub-task with the given weight.
        /// </summary>
        private bool LoadDeleted(string rootPath, double weight)
        {
            return ExecuteTask(new KikDBRecoveryTask(owner, rootPath), weight);
        }
    }

    /// <summary>
    /// Carves Kik records from the backup root and merges into the thread list the chats and
    /// messages that are not already there. Merging happens in one callback per scanned chat.
    /// </summary>
    internal sealed class KikDBRecoveryTask : AsyncTask
    {
        private KikThreadList owner;
        private string rootPath;

        public KikDBRecoveryTask(KikThreadList owner, string rootPath)
        {
            this.owner = owner;
            this.rootPath = rootPath;

        }

        /// <summary>
        /// Scan exceptions are logged and not rethrown, and true is returned either way, so
        /// recovery never fails the thread-list load. The Kik resource lock is released in finally.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            AMDevice baseDevice = owner.Owner.Device.BaseDevice;

            baseDevice.BeginLockRes(AMDeviceResKey.Kik);
            try
            {
                AppRecover.Scan<DRKikChat>(rootPath, OnChatCallback, AppRecover.ScanType.CarveDB, AppRecover.ScanDBType.Kik);
            }
            catch (Exception ex)
            {
                Loger.Error("Load deleted msg error:", ex);
            }
            finally
            {
                baseDevice.EndLockRes(AMDeviceResKey.Kik);
            }

            return true;
        }

        private bool Find(DRKikChat chat, out KikThread exitThread)
        {
            exitThread = null;
            foreach (KikThread t in owner)
            {
                if (t.Id == chat.ChatSessionID)
                {
                    exitThread = t;
                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// A live message matches on row id. A deleted one is compared by sender number, body and
        /// date, and a missing number counts as an empty string.
        /// </summary>
        private bool Find(DRKikMessage msg, KikThread thread)
        {
            string address = msg.Number != null ? msg.Number.Number : String.Empty;
            foreach (KikMsgItem sr in thread.Items)
            {
                if ((!msg.Deleted && sr.Id == msg.RowID) ||
                    (msg.Deleted && sr.Number == address && sr.Body == msg.Body && sr.Time == msg.Date))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Called by AppRecover.Scan with each carved chat and the scan percentage. A new thread is
        /// created from the chat only when no existing thread was found, and messages without a
        /// match are appended to that thread.
        /// </summary>
        private void OnChatCallback(DRKikChat chat, Int32 percent)
        {
            KikThread thread = null;
            if (chat != null)
            {
                if (chat.Deleted || !Find(chat, out thread))
                {
                    if (thread == null)
                    {
                        BaseKikChatRecord record = new BaseKikChatRecord();
                        chat.Fill(record);
                        thread = new KikThread(owner.Owner, record);
                        owner.ListAdd(thread);
                        thread.AcceptChanges();
                    }

                    foreach (DRKikMessage msg in chat.Messages)
                    {
                        if (!Find(msg, thread))
                        {
                            BaseKikMessageRecord record = new BaseKikMessageRecord();
                            msg.Fill(record);
                            KikMsgItem item = new KikMsgItem(thread, record);
                            // A thread whose time is still MinValue or MaxValue takes the date of
                            // the first message added to it.
                            if (thread.Record.time == DateTime.MinValue || thread.Record.time == DateTime.MaxValue)
                            {
                                thread.Record.time = msg.Date;
                            }

                            if (msg.Attachment != null)
                            {
                                BaseKikMsgAttachmentRecord attachRecord = new BaseKikMsgAttachmentRecord();
                                attachRecord.localpath = msg.Attachment.URL;
                                // Message types other than audio, video and photo leave mediaType
                                // at its default.
                                if (msg.MsgType == MESSAGETYPE.Audio)
                                {
                                    attachRecord.mediaType = MediaType.Audio;
                                }
                                else if (msg.MsgType == MESSAGETYPE.Video)
                                {
                                    attachRecord.mediaType = MediaType.Video;
                                }
                                else if (msg.MsgType == MESSAGETYPE.Photo)
                                {
                                    attachRecord.mediaType = MediaType.Photo;
                                }

                                // fileName is the last path segment of the attachment's Type
                                // value, while localpath holds its URL.
                                attachRecord.fileName = UnixPath.GetFileName(msg.Attachment.Type);

                                attachRecord.id = item.Id;
                                // IsRecovered copies msg.Deleted, so attachments of carved live
                                // messages are not flagged as recovered.
                                attachRecord.IsRecovered = msg.Deleted;

                                var at = new KikAttachment(item, attachRecord);
                                item.Attachments.ListAdd(at);
                                at.AcceptChanges();
                                item.Attachments.SyncState = SyncState.InSync;
                            }
                            thread.Items.ListAdd(item);
                            thread.Items.SyncState = SyncState.InSync;
                            item.AcceptChanges();
                        }
                    }
                }
            }
            // Progress is forwarded even when the chat is null.
            base.OnProgress((Int32)percent);
        }
    }

    /// <summary>
    /// Fills only the message count in the thread list's StatItem. It builds no threads and takes
    /// no list lock.
    /// </summary>
    internal class LoadKikStatTask : AsyncTask
    {
        private KikThreadList owner;
        private bool forceReload;

        public LoadKikStatTask(KikThreadList owner, bool forceReload, SyncCompletedHandler completed, object userstate)
            : base(completed, userstate)
        {
            this.owner = owner;
            this.forceReload = forceReload;
        }

        /// <summary>
        /// Returns true even when the database could not be located or opened.
        /// </summary>
        protected override bool OnWork(object userstate)
        {
            var loadDB = new LoadKikDBTask(owner.Owner, null, null);
            if (ExecuteTask(loadDB, null, TaskStep.Fetch, RemainWeight - 0.1))
            {
                LoadKikCount(owner.Owner.Device.BaseDevice, loadDB.DBPath, RemainWeight);
            }

            return true;
        }

        private bool LoadKikCount(AMDevice baseDevice, string dbpath, double stepWeight)
        {
            bool ret = false;
            baseDevice.BeginLockRes(AMDeviceResKey.Kik);
            try
            {
                // Opens KikDB by the path LoadKikDBTask resolved, while the list loaders pass
                // BackupInfo.
                using (var db = new KikDB(dbpath, false))
                {
                    if (db.Exists)
                    {
                        int itemcount = db.GetMsgCount();
                        StatItem stat = owner.StatItem;
                        stat.Count = itemcount;
                        stat.IsDirtied = false;
                        OnStepChanged(stepWeight);

                        ret = true;
                    }
                }
            }
            finally
            {
                baseDevice.EndLockRes(AMDeviceResKey.Kik);
            }
            return ret;
        }
    }

    /// <summary>
    /// Reloads the attachment list of the message that owns it (owner.Owner) and reaches KikManager
    /// through that message's Thread.Owner.
    /// </summary>
    internal class LoadKikAttachmentListTask : AsyncTask
    {
        private KikAttachmentList owner;
        private MobileResLoadWay loadWay;

        public LoadKikAttachmentListTask(KikAttachmentList owner, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userstate)
            : base(completed, userstate)
        {
            this.owner = owner;
            this.loadWay = loadWay;

            // The state is set when the task is created, not when it runs, so the InSync check in
            // OnWork only sees a load that finished after construction.
            owner.SyncState = SyncState.SyncProcess;
        }

        protected override bool OnWork(object userstate)
        {
            bool ret = false;

            KikManager records = owner.Owner.Thread.Owner;
            IOSDevice phone = records.Device;
            AMDevice baseDevice = phone.BaseDevice;

            lock (phone.KikManager.Threads.SyncRoot)
            {
                if (owner.SyncState == SyncState.InSync)
                    return true;

                owner.ListClear();
                LoadKikDBTask loadDB = new LoadKikDBTask(records, null, null);
                // The LoadKikDBTask result only decides whether to continue. KikDB is then opened
                // from BackupInfo, not from loadDB.DBPath.
                if (ExecuteTask(loadDB, null, TaskStep.Fetch, RemainWeight - 0.2))
                {
                    var backupinfo = phone.BackupInfo;
                    ret = LoadKikAttachments(baseDevice, backupinfo, RemainWeight);
                }

                if (ret)
                    owner.SyncState = SyncState.InSync;
                else
                    owner.SyncState = SyncState.None;
            }

            return ret ? base.OnWork(workUserState) : false;
        }

        /// <summary>
        /// Each record from GetAttachments for the owning message becomes a KikAttachment that is
        /// added and accepted. A missing database returns false, which leaves the list empty and
        /// the state None.
        /// </summary>
        private bool LoadKikAttachments(AMDevice baseDevice, IIOSBackupStorage backupInfo, double stepWeigth)
        {
            bool ret = false;
            baseDevice.BeginLockRes(AMDeviceResKey.Kik);
            try
            {
                using (var db = new KikDB(backupInfo, false))
                {
                    if (db.Exists)
                    {
                        foreach (var record in db.GetAttachments(owner.Owner))
                        {
                            KikAttachment at = new KikAttachment(owner.Owner, record);
                            owner.ListAdd(at);
                            at.AcceptChanges();
                        }

                        ret = true;
                    }
                }
            }
            finally
            {
                baseDevice.EndLockRes(AMDeviceResKey.Kik);
            }
            return ret;
        }
    }
}
