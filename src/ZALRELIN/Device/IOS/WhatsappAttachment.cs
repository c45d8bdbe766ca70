/*
 * Represents one attachment of a WhatsApp message, as a record tied to its owning WhatsappMsgItem.
 * It can be built empty, from a title, file name, MIME type and media type, or from an existing
 * record. MsgId and Save reach through the owner: MsgId to the message id, Save to the manager's
 * transaction. LocalFileSize reports the size of the local copy. Explicit interface members expose
 * Id, PreviewPath, Data and Duration.
 */
using System;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.Whatsapp;

namespace ZALRELIN.Device.IOS {
    class WhatsappAttachment : BaseLocalAttachment<BaseWhatsappMsgAttachmentRecord>, IWhatsappAttachment {
        WhatsappMsgItem owner;

        public WhatsappAttachment(WhatsappMsgItem owner) {
            this.owner = owner;
        }

        public WhatsappAttachment(WhatsappMsgItem owner, String title, String fileName, String mimeType, MediaType mediaType) : this(owner) {
            Record.From(title, fileName, mimeType, mediaType);            
        }

        public WhatsappAttachment(WhatsappMsgItem smsItem, BaseWhatsappMsgAttachmentRecord newRecord) : base(newRecord) {
            this.owner = smsItem;
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState) {
            AsyncTask task = GetSaveTask(completed, userState);

            // The task is queued through message, thread and manager onto the shared transaction.
            owner.Thread.Owner.AddTaskDelayCommit(task);
            return task;
        }

        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState) {
            return null;
        }

        public WhatsappMsgItem Owner {
            get { return owner; }
        }

        /// <summary>
        /// Read from the owner each time, so it follows any change to the message id.
        /// </summary>
        public int MsgId {
            get { return owner.Id; }
        }

        public long LocalFileSize {
            get {
                try {
                    // Example: a path to a 2048-byte file gives 2048. An empty path, a missing
                    // file or any exception while reading file info gives 0.
                    if (!String.IsNullOrEmpty(LocalPath)) {
                        System.IO.FileInfo info = new System.IO.FileInfo(LocalPath);
                        if (info.Exists) {
                            return info.Length;
                        }
                    }

                    return 0;
                } catch (Exception) {
                    return 0;
                }
            }
        }

        public int Id {
            get { return Record.id; }
            set { Record.id = value; }
        }

        /// <summary>
        /// The object-keyed id returns the same record id as Id, boxed.
        /// </summary>
        object IObjectIdKeyDataItem.Id { get { return Record.id; } }
        String IWhatsappAttachment.PreviewPath { get { return this.PreviewPath; } }
        IAttachmentData IAttachment2.Data { get { return this.Data; } }
        TimeSpan IAttachment2.Duration { get { return Duration; } }
    }
}
