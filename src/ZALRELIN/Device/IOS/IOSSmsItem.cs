/*
 * Adapts one SmsItem record to ISmsItem, mapping its numeric flags to booleans and wrapping its
 * address and attachments in new objects on each read.
 */
using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
   public class IOSSmsItem : ISmsItem
    {
        public SmsItem record;

        public IOSSmsItem(SmsItem record)
        {
            this.record = record;
        }
        public int ThreadId
        {
            get { return this.record.chat_id; }
        }

        public int Id
        {
            get { return this.record.msg_id; }
        }

        public int HandleId
        {
            get { return this.record.handle_id; }
        }

        public IPhoneAddress IAddress
        {
            // A new wrapper is created from the record's PhoneAddress on every read.
            get { return new IOSPhoneAddress(record.address); }
        }

        public string Subject
        {
            get { return this.record.subject; }
        }

        public string Text
        {
            get { return this.record.text; }
        }

        public DateTime Createtime
        {
            get { return this.record.createtime; }
        }

        /// <summary>
        /// Only a stored 1 counts as sent by the user; 0 or any other value gives false.
        /// </summary>
        public bool SendedByMe
        {
            get { return this.record.is_from_me == 1; }
        }

        /// <summary>
        /// Success means the error field is exactly 0; any nonzero code reads as failed.
        /// </summary>
        public bool SendSuccess
        {
            get { return 0 == this.record.error; }
        }

        public MessageType Type
        {
            get { return record.service; }
        }

        public bool HasAttachments
        {
            get { return record.has_attachments == 1; }
        }

        /// <summary>
        /// Builds a fresh list on each access; any exception, such as from a null attachment
        /// collection, is swallowed, leaving an empty or partly filled list instead of an error.
        /// </summary>
        public List<IAttachment> Attchments
        {
            get
            {
                List<IAttachment> attachments = new List<IAttachment>();
                try
                {
                    foreach (Attchment attach in record.attchments)
                    {
                        attachments.Add(new IOSAttachment(attach));
                    }
                }
                catch
                {
                }
                return attachments;
            }
        }

        internal ZALRELIN.Device.IOS.SmsItem iosSmsItem
        {
            get { return record; }
        }
    }
}
