/*
 * Represents one conversation owned by an SMSManager. It keeps an IOSThreadRecord and an
 * SmsItemList of messages. When built from a loaded record, it raises the manager's maxThreadId
 * and copies non-empty account ids and logins into the manager's fields for either the
 * iMessage-style (ismadrid) or the SMS account. Changes to its items mark the thread as modified,
 * and purging it clears its items. Save queues a MultiAsyncTask with the thread's own save, added
 * only when changed, followed by its items' batch. AddAllSmsNumbers merges each message's number
 * into the record's participant list, and IsMadrid and SmsType are worked out from the item types.
 */
#region Using directives
using System;
using System.Collections.Generic;

using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.SMS;
using ZALRELIN.Common;

#endregion

namespace ZALRELIN.Device.IOS
{
	class SmsThread : BaseSmsThread<IOSThreadRecord>, IBaseIOSSmsThread
    {
        #region Variables

        // Parent
        SMSManager owner;

        /// <summary>
        /// Both constructors subscribe OnSmsItemChanged here, so that changes to messages reach the
        /// thread's own state.
        /// </summary>
        SmsItemList items;

        internal int autoid;

        private string country;

        private string lastNumber;
        #endregion

        #region Constructions

        internal SmsThread(SMSManager owner)
        {
            this.owner = owner;

            items = new SmsItemList(this);
            items.ItemChanged += new DataItemChangeEventHandler(OnSmsItemChanged);
        }

        internal SmsThread(SMSManager owner, IOSThreadRecord record)
            : base(record)
        {
            this.owner = owner;

            // Keeps the manager's maxThreadId at the highest id among loaded threads.
            if (record.id > owner.maxThreadId)
            {
                owner.maxThreadId = record.id;
            }

            items = new SmsItemList(this);
            items.ItemChanged += new DataItemChangeEventHandler(OnSmsItemChanged);

            if (record != null)
            {
                // Only non-empty values overwrite the manager's fields, so with several loaded
                // threads the last one that carries a value sets them.
                if (record.ismadrid)
                {
                    if (!string.IsNullOrEmpty(record.accountId))
                    {
                        owner.giMsgAccount_id = record.accountId;
                    }
                    if (!string.IsNullOrEmpty(record.accountLogin))
                    {
                        owner.giMsgAccount_login = record.accountLogin;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(record.accountId))
                    {
                        owner.gSMSAccount_id = record.accountId;
                    }
                    if (!string.IsNullOrEmpty(record.accountLogin))
                    {
                        owner.gSMSAccount_login = record.accountLogin;
                    }
                }
            }
        }

        #endregion

        #region Methods

        public override void Assign(object source)
        {
            base.Assign(source);

            ISmsThread2 thread = source as ISmsThread2;
            // An empty or null UID in the source keeps the current group id.
            if (thread != null && !string.IsNullOrEmpty(thread.UID))
            {
                UID = thread.UID;
            }
        }

        protected override void OnLoadName(IMsgNumber number)
        {
            base.OnLoadName(number);

            // The contact is matched by number or email. Its id and name always replace those on
            // the number, but its picture is used only when the number has no head image yet.
            IContact contact = owner.Device.ContactManager.Contacts.FindByNumberOrEmail(number.Number);
            if (contact != null)
            {
                number.ContactId = contact.Id;
                number.ContactName = contact.FullName;
                if (number.HeadImage == null && contact.PictureData != null)
                {
                    number.HeadImage = new BaseThumbnailImage(contact.PictureData);
                }
            }
        }

        private void OnSmsItemChanged(object sender, DataItemChangeEventArgs e)
        {
            DataItemAction action = e.Action;
            // An added or modified item, or a changed child of one, marks the thread modified.
            // This happens only while the thread is unchanged (None); any other state is left as
            // is, so SetModified does not overwrite it.
            if (action == DataItemAction.Add ||
                action == DataItemAction.Modify ||
                action == DataItemAction.ModifyChild)
            {
                if (ItemState == DataItemState.None)
                {
                    SetModified();
                }
            }
        }

        protected override void OnItemChanged(DataItemAction action)
        {
            base.OnItemChanged(action);

            if (ItemState == DataItemState.Purged)
            {
                items.Clear();
            }
        }

        #region IDataItem implement
        /// <summary>
        /// Starts a plain AsyncTask with the given callback; no thread data is read here.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = new AsyncTask(completed, userState);
            task.Start();
            return task;
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            AsyncTask task = GetSaveTask(completed, userState);
            Owner.AddTaskDelayCommit(task);
            return task;
        }

        /// <summary>
        /// Same pattern as SmsItem.GetSaveTask: completed is passed only to the SaveThreadTask, and
        /// the items' batch is always added with null callbacks.
        /// </summary>
        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            MultiAsyncTask multiTask = new MultiAsyncTask(null, null);
            if (HasChange)
            {
                multiTask.Add(new SaveThreadTask(this, completed, userState));
            }
            multiTask.Add(Items.GetSaveTask(null, null, null));
            return multiTask;
        }
        #endregion

        #region ISmsThread member

        public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
        {
            // Sending is not offered for this thread type: every call throws, and task is never
            // set.
            throw new NotSupportedException();
        }
        #endregion

        /// <summary>
        /// Uses the loose comparison mode (third argument true) and stops at the first match.
        /// </summary>
        private static bool ContainsNumber(string value, IEnumerable<string> list)
        {
            foreach (string v in list)
            {
                if (PhoneNumberUtils.compare(value, v, true))
                {
                    return true;
                }
            }
            return false;
        }

        public void AddAllSmsNumbers()
        {
            // Seeded from the record's existing participants, skipping empties and numbers that
            // ContainsStrictly already finds in the list.
            List<string> existNumbers = new List<string>();
            // add all existed numbers
            foreach (IMsgNumber info in Record.numberInfos)
            {
                string number = info.Number;
                if (!string.IsNullOrEmpty(number) &&
                    !PhoneNumberUtils.ContainsStrictly(number, existNumbers))
                {
                    existNumbers.Add(number);
                }
            }
            foreach (ISmsItem smsItem in Items)
            {
                // Separators are stripped, and the cleaned number is written back to the message
                // before matching.
                string msgNumber = PhoneNumberUtils.stripSeparators(smsItem.Number);
                if (!string.IsNullOrEmpty(msgNumber))
                {
                    smsItem.Number = msgNumber;
                }
                if (!string.IsNullOrEmpty(msgNumber))
                {
                    // Only iMessage-type threads or received messages are reconciled with the
                    // participant list; sent SMS keep their own form.
                    if ((IsMadrid || smsItem.SendState == SmsSendState.Received))
                    {
                        string strictlyMatchedNumber = PhoneNumberUtils.FindStrictly(msgNumber, existNumbers);
                        if (!string.IsNullOrEmpty(strictlyMatchedNumber))
                        {
                            // The longer form wins. For example, with "+15551234" stored and
                            // "5551234" in the message, the message takes "+15551234", if
                            // FindStrictly pairs the two. A longer message number replaces the
                            // stored one only when it starts with "+", and it is replaced in both
                            // existNumbers and the record.
                            if (strictlyMatchedNumber.Length > msgNumber.Length)
                            {
                                smsItem.Number = strictlyMatchedNumber;
                            }
                            else if (msgNumber.Length > strictlyMatchedNumber.Length && msgNumber.StartsWith("+"))
                            {
                                existNumbers.Remove(strictlyMatchedNumber);
                                Record.numberInfos.RemoveAll(strictlyMatchedNumber);
                                existNumbers.Add(msgNumber);
                            }
                        }
                    }
                }
            }
            // With no messages, lastNumber keeps its earlier value.
            if (Items.Count > 0)
            {
                lastNumber = Items[Items.Count - 1].Number;
            }
            // The merged numbers are added to the record after all messages are processed.
            Record.numberInfos.CheckAddRange(existNumbers);
        }

        #endregion

        #region Properties

        public SMSManager Owner
        {
            get
            {
                return owner;
            }
        }

        public string UID
        {
            get { return Record.group_id; }
            set { Record.group_id = value; }
        }

        public string ChatIdentifier
        {
            get
            {
                return Record.chatId;
            }
            set
            {
                Record.chatId = value;
            }
        }

        public bool IsMadrid
        {
            get
            {
                // A stored true returns at once. Otherwise the first Madrid item found sets the
                // record flag permanently, so later reads skip the scan.
                bool smsType = Record.ismadrid;
                if (smsType)
                {
                    return smsType;
                }
                foreach(ISmsItem si in items)
                {
                    if (si.SmsType == SmsType.Madrid)
                    {
                        smsType = true;
                        Record.ismadrid = smsType;
                        break;
                    }
                }
                return smsType;
            }
            set
            {
                // Setting the flag also rewrites every item's type, to Madrid for true and Free
                // for false.
                Record.ismadrid = value;
                SmsType smsType = value ? SmsType.Madrid : SmsType.Free;

                foreach (ISmsItem si in items)
                {
                    si.SmsType = smsType;
                }
            }
        }

        public SmsType SmsType
        {
            get
            {
                // Madrid items count toward smsCount; Free and Chat items count toward mmsCount;
                // other types are ignored. With no counted items, the record flag decides. Both
                // kinds present give Unknow, for example 2 Madrid and 1 Chat. A single kind gives
                // that kind, for example 3 Madrid and none else gives Madrid.
                int smsCount = 0;
                int mmsCount = 0;
                foreach (ISmsItem smsItem in items)
                {
                    SmsType st = smsItem.SmsType;
                    switch (st)
                    {
                        case SmsType.Free:
                        case SmsType.Chat:
                            mmsCount++;
                            break;
                        case SmsType.Madrid:
                            smsCount++;
                            break;
                        default:
                            break;
                    }
                }

                SmsType type;
                if (smsCount == 0 && mmsCount == 0)
                {
                    if (Record.ismadrid)
                     {
                        type = SmsType.Madrid;
                    }
                    else
                    {
                        type = SmsType.Free;
                    }
                }
                else if (smsCount > 0 && mmsCount > 0)
                {
                    type = SmsType.Unknow;
                }
                else if (smsCount > 0)
                {
                    type = SmsType.Madrid;
                }
                else if (mmsCount > 0)
                {
                    type = SmsType.Free;
                }
                else
                {
                    type = SmsType.Unknow;
                }
                return type;
            }
        }

        public string LastNumber
        {
            // Set only by AddAllSmsNumbers, from the last message's number.
            get { return lastNumber; }
        }

        public SmsSendState LastState
        {
            get { return Record.laststate; }
        }

        public SmsItemList Items
        {
            get
            {
                return items;
            }
        }


        ISmsItemList ISmsThread.Items
        {
            get
            {
                return items;
            }
        }


        IMsgItemList IMsgThread.Items
        {
            get
            {
                return items;
            }
        }

        #endregion

        #region IBaseIOSSmsThread2 members
        /// <summary>
        /// Both account methods forward to the owning SMSManager.
        /// </summary>
        public string CheckAddAccount(string accountLogin, bool isMadrid)
        {
            return owner.CheckAddAccount(accountLogin, isMadrid);
        }

        public string CheckAddAccountLogin(string accountLogin, bool isMadrid)
        {
            return owner.CheckAddAccountLogin(accountLogin, isMadrid);
        }

        public string TwoLetterRegionName
        {
            get
            {
                string loc = country;
                // A per-thread country set through the setter takes priority. A null or empty
                // value falls back to the device's region.
                if (string.IsNullOrEmpty(loc))
                {
                    loc = owner.Device.DeviceInfo.TwoLetterRegionName;
                }
                return loc;
            }
            set
            {
                country = value;
            }
        }

        public bool TelephonyCapability
        {
            get { return owner.Device.DeviceInfo.TelephonyCapability; }
        }
        #endregion

        #region IBaseIOSSmsThread members

        /// <summary>
        /// Set-only interface route that writes the id through the base class.
        /// </summary>
        int IRWIntIdKeyDataItem.Id
        {
            set
            {
                base.Id = value;
            }
        }
        #endregion
    }
}
