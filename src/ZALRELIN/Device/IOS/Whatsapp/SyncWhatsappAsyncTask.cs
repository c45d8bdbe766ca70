/*
 * Defines WhatsApp write tasks, each of which applies one change to a WhatsApp message database
 * through Prepare. The abstract base hands the data item and the item-completed handler to
 * SyncItemAsyncTask. The subclasses here cover a thread, a message and an attachment; each calls
 * the matching database update and stores the outcome in IsSuccess.
 */
using System;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.Whatsapp
{
    internal abstract class SyncWhatsappAsyncTask : SyncItemAsyncTask, ITransactionAsyncTask
    {
        public SyncWhatsappAsyncTask(IDataItem dataItem, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, null, null, userState, itemCompleted, dataItem)
        {
        }

        public bool WithCount
        {
            get { return Action == SyncItemAction.Remove; }
        }

        public abstract bool Prepare(IWhatsappMsgDB smsdb);
    }

    internal class SaveWhatsappThreadTask : SyncWhatsappAsyncTask
    {
        public SaveWhatsappThreadTask(WhatsappThread thread, SyncItemCompletedHandler itemCompleted, object userState)
            : base(thread, itemCompleted, userState)
        {
        }

        /// <summary>
        /// Casts the base data item, which this class's constructor only accepts as a
        /// WhatsappThread.
        /// </summary>
        public WhatsappThread DataItem { get { return (WhatsappThread)base.DataItem; } }

        public override bool Prepare(IWhatsappMsgDB whatsappdb)
        {
            // Succeeds only when at least one row was updated, so an update that matches no thread
            // fails; the message save below follows the same rule.
            IsSuccess = whatsappdb.UpdateThread(DataItem) > 0;
            return IsSuccess;
        }
    }

    internal class SaveWhatsappItemTask : SyncWhatsappAsyncTask
    {
        public SaveWhatsappItemTask(WhatsappMsgItem item, SyncItemCompletedHandler itemCompleted, object userState)
            : base(item, itemCompleted, userState)
        {
        }

        /// <summary>
        /// Casts the base data item, which this class's constructor only accepts as a
        /// WhatsappMsgItem.
        /// </summary>
        public WhatsappMsgItem DataItem { get { return (WhatsappMsgItem)base.DataItem; } }

        public override bool Prepare(IWhatsappMsgDB whatsappdb)
        {
            IsSuccess = whatsappdb.UpdateItem(DataItem) > 0;
            return IsSuccess;
        }
    }

    internal class SaveWhatsappAttachmentTask : SyncWhatsappAsyncTask
    {
        public SaveWhatsappAttachmentTask(WhatsappAttachment item, SyncItemCompletedHandler itemCompleted, object userState)
            : base(item, itemCompleted, userState)
        {
        }

        public WhatsappAttachment DataItem { get { return (WhatsappAttachment)base.DataItem; } }

        public override bool Prepare(IWhatsappMsgDB whatsappdb)
        {
            // Any non-negative result counts here, so an attachment update that touches no rows
            // still succeeds, unlike the thread and message saves.
            IsSuccess = whatsappdb.UpdateAttachment(DataItem) >= 0;
            return IsSuccess;
        }
    }
}
