/*
 * Recovers Viber chats from a device backup and merges them into a live thread list.
 * ViberDBRecoveryTask scans the backup root while holding the device's DLoc resource lock. Each
 * recovered chat passes through a callback that creates threads or messages in the owner list and
 * reports progress. ViberUtils builds ViberDB instances and the backup paths they read.
 */
namespace ZALRELIN.Device.IOS.Viber
{
    using System;
    using System.IO;
    using ZALRELIN.Common;
    using ZALRELIN.Device.Base;
    using ZALRELIN.Device.IOS.Protocols;
    using ZALRELIN.Device.Recovery;

    sealed class ViberDBRecoveryTask : AsyncTask
    {
        ViberThreadList owner;
        string rootPath;

        public ViberDBRecoveryTask(ViberThreadList owner, string rootPath)
        {
            this.owner = owner;
            this.rootPath = rootPath;
        }

        /// <summary>
        /// The lock is released in finally, even when the scan throws. Scan errors are logged, and
        /// the task still reports success.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            IOSDevice idevice = this.owner.Owner.Device;
            ZALRELIN.Device.IOS.Protocols.AMDevice device = idevice.BaseDevice;

            device.BeginLockRes(ZALRELIN.Device.IOS.Protocols.AMDeviceResKey.DLoc);

            try
            {
                AppRecover.Scan<DRViberChat>(rootPath, OnChatCallback, AppRecover.ScanType.Table, AppRecover.ScanDBType.Viber | AppRecover.ScanDBType.AppSuffix);
            }
            catch (Exception e)
            {
                Loger.Error("Load deleted msg error:", e);
            }
            finally
            {
                device.EndLockRes(ZALRELIN.Device.IOS.Protocols.AMDeviceResKey.DLoc);
            }

            return true;
        }

        /// <summary>
        /// Sets exitThread to the first thread in the owner whose Id equals the chat's session id.
        /// </summary>
        bool Find(DRViberChat chat, out ViberThread exitThread)
        {
            exitThread = null;
            foreach (var thread in this.owner)
            {
                if (thread.Id == chat.ChatSessionID)
                {
                    exitThread = thread;
                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// A null chat adds nothing but still reports progress.
        /// </summary>
        void OnChatCallback(DRViberChat chat, int percent)
        {
            ViberThread thread = null;
            if (null != chat)
            {
                // Because Find returns false, this branch runs for every chat. A live chat whose id
                // matches an existing thread gets the messages that thread lacks; a deleted chat, for
                // which Find is not called, or a chat with no match gets a new thread.
                if (chat.Deleted == true || Find(chat, out thread) == false)
                {
                    if (null == thread)
                    {
                        BaseViberChatRecord tc = new BaseViberChatRecord();
                        chat.Fill(tc);
                        // A new thread is added to the owner list and marked unchanged with
                        // AcceptChanges, so recovered records are not treated as pending edits.
                        thread = new ViberThread(this.owner.Owner, tc);
                        this.owner.ListAdd(thread);
                        thread.AcceptChanges();
                    }

                    foreach (DRViberMessage m in chat.Messages)
                    {
                        // A live message the thread already holds (same row id) is not added again.
                        if (!m.Deleted && thread.Items.Find(m.RowID) != null)
                        {
                            continue;
                        }
                        BaseViberMessageRecord tm = new BaseViberMessageRecord();
                        m.Fill(tm);
                        ViberMsgItem tmsgItem = new ViberMsgItem(thread, tm);
                        thread.Items.ListAdd(tmsgItem);
                        tmsgItem.AcceptChanges();
                    }
                }
            }

            this.OnProgress(percent);
        }
    }

    /// <summary>
    /// Viber app 相关
    /// </summary>
    static class ViberUtils
    {
        public static IViberDB GetViberDB(AMDevice device, string dbpath, bool needCheckCreateDB)
        {
            return new ViberDB(dbpath, needCheckCreateDB);
        }

        public static IViberDB GetViberDB(string dbpath)
        {
            return new ViberDB(dbpath, true);
        }

        /// <summary>
        /// The database path is the backup root joined with the backup file path for a fixed file
        /// id; the file's existence is not checked.
        /// </summary>
        public static void InitViberPath(IOSDevice device, out string rootPath, out string dbPath)
        {
            rootPath = device.BackupManager.GetBackupPath();

            dbPath = Path.Combine(rootPath, device.BackupManager.GetBackupFilePath(@"83b9310399a905c7781f95580174f321cd18fd97"));
        }


    }
}
