/*
 * Scans the Line databases under a root path for deleted chats and messages and merges them into
 * an already loaded LineThreadList. OnWork holds the LineDB device resource lock for the whole
 * scan and hands each scanned chat to OnChatCallback. The callback reuses the thread whose Id
 * matches the chat's session id, or creates one from the chat. It then adds only the messages that
 * Find does not match among that thread's items. Scan errors are logged, and the task still
 * returns true.
 */
namespace ZALRELIN.Device.IOS.Line {
    using System;
    using ZALRELIN.Device.Base;
    using ZALRELIN.Device.IOS.Protocols;
    using ZALRELIN.Device.Recovery;
    using ZALRELIN.Common;

    
    internal sealed class LineDBRecoveryTask : AsyncTask {
        LineThreadList owner;
        string rootPath;

        public LineDBRecoveryTask(LineThreadList owner, string rootPath) {
            this.owner = owner;
            this.rootPath = rootPath;
        }

        protected override bool OnWork(object workUserState) {
            AMDevice baseDevice = owner.Owner.Device.BaseDevice;
            // The lock is held around the scan so other tasks using the same resource key wait for
            // it. The finally block releases it even when Scan throws.
            baseDevice.BeginLockRes(AMDeviceResKey.LineDB);
            try {
                AppRecover.Scan<DRLineChat>(rootPath, new AppRecover.ScanItemCallBack<DRLineChat>(this.OnChatCallback), AppRecover.ScanType.OnlyDeleted, AppRecover.ScanDBType.Line);
            }
            catch (Exception ex) {
                Loger.Error("Load deleted msg error:", ex);
            }
            finally {
                baseDevice.EndLockRes(AMDeviceResKey.LineDB);
            }
            return true;
        }

        private bool Find(DRLineChat chat, out LineThread exitThread) {
            exitThread = null;
            foreach (LineThread thread in owner) {
                // A thread whose Id equals the chat's ChatSessionID is reported through
                // exitThread, so the caller can reuse it.
                if (thread.Id == chat.ChatSessionID) {
                    exitThread = thread;
                    break;
                }
            }
            return false;
        }

        private unsafe bool Find(DRLineMessage msg, LineThread thread) {
            // Number is a pointer; when it is null, the number compares as the empty string.
            string phoneNumber = ((IntPtr)msg.Number != IntPtr.Zero)
                    ? msg.Number->Number
                    : string.Empty;
            foreach (LineMsgItem item in thread.Items) {
                // && binds tighter than ||. A live message matches by row id alone, and a deleted
                // one must match number, body and date together.
                if (!msg.Deleted && item.Id == msg.RowID
                     || msg.Deleted && item.Number == phoneNumber && item.Body == msg.Body && item.Time == msg.Date) {
                    return true;
                }
            }
            return false;
        }

        private void OnChatCallback(DRLineChat chat, int percent) {
            LineThread thread = null;

            if (chat != null) {
                if (chat.Deleted || !Find(chat, out thread)) {

                    // A thread found by Find is reused. Otherwise one is built from the chat's own
                    // fields, added to the list and committed with AcceptChanges before any
                    // messages go into it.
                    if (thread == null) {
                        BaseLineChatRecord chatRecord = new BaseLineChatRecord();
                        chat.Fill(chatRecord);
                        thread = new LineThread(owner.Owner, chatRecord);
                        owner.ListAdd(thread);
                        thread.AcceptChanges();
                    }

                    foreach (DRLineMessage message in chat.Messages) {
                        if (!Find(message, thread)) {
                            BaseLineMessageRecord messageR = new BaseLineMessageRecord();
                            message.Fill(messageR);
                            LineMsgItem msgItem = new LineMsgItem(thread, messageR);
                            thread.Items.ListAdd(msgItem);
                            // Marks the thread's items Loaded once recovered messages have been
                            // added to it.
                            thread.Items.SyncState = SyncState.Loaded;
                            msgItem.AcceptChanges();
                        }
                    }
                }
            }

            // Progress is reported for every callback, including a null chat.
            base.OnProgress(percent);
        }
    }
}
