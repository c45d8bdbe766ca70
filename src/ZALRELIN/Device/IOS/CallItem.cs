/*
 * Wraps one call-log record as a list item tied to its CallManager. One constructor adopts a
 * record read from the device database, and the other fills a new record's fields in place as a
 * normal call. Name loading adds contact details found through the owner's device. Saving hands a
 * SaveCallItemTask to the owner's transaction, so the save runs at commit.
 */
using System;

using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.Calllog;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    internal class CallItem : BaseCalllog<BaseCalllogRecord>, ICallItem
    {
        private CallManager owner;

        public CallItem(CallManager owner, BaseCalllogRecord record)
            : base(record)
        {
            this.owner = owner;
        }

        public CallItem(CallManager owner, int id, string number, DateTime time, TimeSpan duration, CallType calltype)
        {
            this.owner = owner;
            Record.id = id;
            Record.number = number;
            Record.time = time;
            Record.duration = duration;
            Record.calltype = calltype;
            Record.extcalltype = ExtCallType.Normal;
        }

        protected override void OnLoadName(IMsgNumber number)
        {
            base.OnLoadName(number);

            // Matches by number or email against the device's contact list; when nothing matches,
            // the number keeps only what the base class loaded.
            IContact contact = owner.Device.ContactManager.Contacts.FindByNumberOrEmail(number.Number);
            if (contact != null)
            {
                number.ContactId = contact.Id;
                number.ContactName = contact.FullName;

                // An existing head image is never replaced; the contact picture is used only when
                // none was loaded and the contact has one.
                if ((null == number.HeadImage) && (null != contact.PictureData))
                {
                    number.HeadImage = new BaseThumbnailImage(contact.PictureData);
                }
            }
        }

        public override IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            AsyncTask task = this.GetSaveTask(completed, userState);
            // The task goes to the owner's transaction with delayed commit instead of being
            // started here, and is returned so the caller can track it.
            Owner.AddTaskDelayCommit(task);
            return task;
        }

        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            return new SaveCallItemTask(this, completed, userState);
        }

        public CallManager Owner
        {
            get { return this.owner; }
        }
    }
}
