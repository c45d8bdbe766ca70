/*
 * Scans a backup folder for WhatsApp chats, including deleted ones, and merges what it finds into
 * an already loaded thread list. OnWork runs the scan under the device's Sms resource lock. For
 * each chat the scan reports, OnChatCallback finds or creates the thread, adds the messages not
 * already present along with any LocationMOVAttach attachment, and forwards the scan percentage as
 * progress. Scan errors are logged, and the task still returns true.
 */
using System;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;
using System.IO;
using ZALRELIN.Device.Recovery;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Whatsapp
{
    internal sealed class WhatsappDBRecoveryTask : AsyncTask
    {
        WhatsappThreadList owner;
        string rootPath;

        public WhatsappDBRecoveryTask(WhatsappThreadList owner, string rootPath)
        {
            this.owner = owner;
            this.rootPath = rootPath;
        }

        protected override bool OnWork(object workUserState)
        {
            AMDevice baseDevice = owner.Owner.Device.BaseDevice;
            baseDevice.BeginLockRes(AMDeviceResKey.Sms);
            try
            {
                // OnChatCallback receives each chat the scan reports, together with the scan's
                // percent.
                AppRecover.Scan<DRWhatsappChat>(rootPath, OnChatCallback, AppRecover.ScanType.File, AppRecover.ScanDBType.Whatsapp);
            }
            catch (Exception e)
            {
                // The error is logged and swallowed, so a failed scan does not fail the task.
                Loger.Error(@"Load deleted msg error:", e);
            }
            finally
            {
                baseDevice.EndLockRes(AMDeviceResKey.Sms);
            }
            return true;
        }

        /// <summary>
        /// Sets exitThread to the loaded thread whose Id equals the chat's session id, or to null
        /// when none matches.
        /// </summary>
        private bool Find(DRWhatsappChat chat, out WhatsappThread exitThread)
        {
            exitThread = null;
            foreach (var item in owner)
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
        /// A message already counts as present when one of two tests matches. A message that is not
        /// deleted matches on Id equal to RowID. A deleted message matches only when number, body
        /// and time are all equal.
        /// </summary>
        private bool Find(DRWhatsappMessage msg, WhatsappThread thread)
        {
            foreach (WhatsappMsgItem item in thread.Items)
            {
                if ((!msg.Deleted && item.Id == msg.RowID)
                    || (msg.Deleted && item.Number == msg.Number && item.Body == msg.Body && item.Time == msg.Date))
                {
                    return true;
                }
            }
            return false;
        }

        unsafe private void OnChatCallback(DRWhatsappChat chat, int percent)
        {
            WhatsappThread thread = null;

            if (chat != null)
            {
                if (chat.Deleted || !Find(chat, out thread))
                {
                    // A thread is created only when no loaded thread matched; otherwise the
                    // recovered messages join the existing thread.
                    if (thread == null)
                    {
                        BaseWhatsappMsgThreadRecord r = new BaseWhatsappMsgThreadRecord();
                        chat.Fill(r);
                        thread = new WhatsappThread(owner.Owner, r);
                        owner.ListAdd(thread);
                        thread.AcceptChanges();
                    }

                    foreach (DRWhatsappMessage item in chat.Messages)
                    {
                        if (!Find(item, thread))
                        {
                            BaseWhatsappMessageRecord r = new BaseWhatsappMessageRecord();
                            item.Fill(r);
                            WhatsappMsgItem msgItem = new WhatsappMsgItem(thread, r);
                            // A thread with no real time (MinValue or MaxValue) takes the date of
                            // the first recovered message added to it.
                            if (thread.Record.time == DateTime.MinValue || thread.Record.time == DateTime.MaxValue)
                            {
                                thread.Record.time = item.Date;
                            }



                            if (item.LocationMOVAttach != null)
                            {
                                BaseWhatsappMsgAttachmentRecord r2 = new BaseWhatsappMsgAttachmentRecord();
                                // LocationMOVAttach is a native pointer, which is why the method
                                // is unsafe; it is dereferenced only after the null check.
                                item.LocationMOVAttach->Fill(r2);
                                // The attachment is tied to the new message's Id, and IsRecovered
                                // follows whether that message was deleted.
                                r2.msgid = msgItem.Id;
                                r2.IsRecovered = item.Deleted;
                                WhatsappAttachment attach = new WhatsappAttachment(msgItem, r2);
                                msgItem.Attachments.ListAdd(attach);
                                attach.AcceptChanges();
                                msgItem.Attachments.SyncState = SyncState.Synced;

                            }

                            thread.Items.ListAdd(msgItem);
                            // Items is marked Synced each time a message is added, so a newly
                            // created thread's items count as loaded.
                            thread.Items.SyncState = SyncState.Synced;
                            msgItem.AcceptChanges();
                        }
                    }
                }
            }

            // Progress is reported on every callback, including for null chats.
            OnProgress(percent);
        }
    }
}
