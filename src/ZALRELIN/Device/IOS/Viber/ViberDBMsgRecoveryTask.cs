/*
 * Recovers deleted Viber chats and messages by scanning the WAL file under rootPath and merging
 * them into a ViberThreadList. OnWork holds the device's Viber resource lock during the scan, logs
 * and swallows exceptions, and returns true. For each scanned chat, OnChatCallback finds or
 * creates the thread, then adds each message that Find does not match, with its LocationMOVAttach
 * attachment when present.
 */
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Recovery;

namespace ZALRELIN.Device.IOS.Viber
{
    sealed class ViberDBMsgRecoveryTask : AsyncTask
    {
        private ViberThreadList owner;
        private string rootPath;
        public ViberDBMsgRecoveryTask(ViberThreadList owner, string rootPath)
        {
            this.owner = owner;
            this.rootPath = rootPath;
        }

        protected override bool OnWork(object workUserState)
        {
            AMDevice baseDevice = owner.Owner.Device.BaseDevice;
            baseDevice.BeginLockRes(AMDeviceResKey.Viber);
            try
            {
                AppRecover.Scan<DRViberChat>(rootPath,
                    OnChatCallback,
                    AppRecover.ScanType.WalFile,
                    AppRecover.ScanDBType.ViberSMS);
            }
            catch (System.Exception exp)
            {
                ZALRELIN.Common.Loger.Error("Load deleted msg error:", exp);
            }
            finally
            {
                baseDevice.EndLockRes(AMDeviceResKey.Viber);
            }
            return true;
        }

        /// <summary>
        /// Looks for an existing thread whose Id equals ChatSessionID and hands it back through
        /// exitThread; the first match wins.
        /// </summary>
        bool Find(DRViberChat chat, out ViberThread exitThread)
        {
            exitThread = null;
            foreach (ViberThread item in owner)
            {
                if (item.Id == chat.ChatSessionID)
                {
                    exitThread = item;
                    break;
                }
            }
            return false;
        }

        /// <summary>
        /// A message not flagged deleted matches an item with the same Id as its RowID. A deleted
        /// one matches only when number, body and time all equal an item's values, and a message
        /// without a number compares as an empty string.
        /// </summary>
        unsafe bool Find(DRViberMessage msg, ViberThread thread)
        {
            string number = msg.Number != null ? msg.Number->Number : string.Empty;
            foreach (ViberMsgItem item in thread.Items)
            {
                if ((!msg.Deleted && item.Id == msg.RowID) ||
                    (msg.Deleted && (item.Number == number &&
                    item.Body == msg.Body &&
                    item.Time == msg.Date
                    )))
                {
                    return true;
                }
            }
            return false;
        }

        unsafe void OnChatCallback(DRViberChat chat, int percent)
        {
            ViberThread thread = null;

            if (chat != null)
            {
                // For a deleted chat Find is not called, so thread stays null and a new thread is
                // created even if one with the same id already exists.
                if (chat.Deleted || !Find(chat, out thread))
                {
                    if (null == thread)
                    {
                        BaseViberChatRecord _chatRecord = new BaseViberChatRecord();
                        chat.Fill(_chatRecord);
                        thread = new ViberThread(owner.Owner, _chatRecord);
                        owner.ListAdd(thread);
                        thread.AcceptChanges();
                    }

                    foreach (DRViberMessage msg in chat.Messages)
                    {
                        if (!Find(msg, thread))
                        {
                            BaseViberMessageRecord _msgRecord = new BaseViberMessageRecord();
                            msg.Fill(_msgRecord);
                            ViberMsgItem vmi = new ViberMsgItem(thread, _msgRecord);

                            // A thread whose time is unset (MinValue or MaxValue) takes the date
                            // of the first message added to it.
                            if (thread.Record.time == System.DateTime.MinValue || thread.Record.time == System.DateTime.MaxValue)
                            {
                                thread.Record.time = msg.Date;
                            }

                            if (null != msg.LocationMOVAttach)
                            {
                                BaseViberAttachmentRecord _attachmentRecord = new BaseViberAttachmentRecord();
                                msg.LocationMOVAttach->Fill(_attachmentRecord);
                                // The attachment takes the message's id, and IsRecovered copies
                                // the message's Deleted flag.
                                _attachmentRecord.id = vmi.Id;
                                _attachmentRecord.IsRecovered = msg.Deleted;

                                ViberAttachment va = new ViberAttachment(vmi, _attachmentRecord);

                                vmi.Attachments.ListAdd(va);
                                va.AcceptChanges();
                                vmi.Attachments.SyncState = SyncState.Loaded;
                            }
                            thread.Items.ListAdd(vmi);
                            thread.Items.SyncState = SyncState.Loaded;
                            vmi.AcceptChanges();
                        }
                    }
                }
            }

            // Progress is reported on every callback, including those with a null chat.
            OnProgress(percent);
        }
    }
}
