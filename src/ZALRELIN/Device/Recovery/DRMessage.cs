using System;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// A text message found by the database recovery scan of sms.db, with the thread (GroupId) it
    /// belonged to.
    /// </summary>
    public class DRMessage
    {
        public int RowId { get; set; }
        public int GroupId { get; set; }
        public bool Deleted { get; set; }
        public string Address { get; set; }
        public string Text { get; set; }
        public string Subject { get; set; }
        public DateTime Date { get; set; }
        public bool IsFromMe { get; set; }
        public bool IsRead { get; set; }
        public bool IsMadrid { get; set; }

        /// <summary>Copies the message into a message record, with RowId as its id.</summary>
        public void Fill(IOSSmsRecord record)
        {
            record.id = RowId;
            record.chat_id = GroupId;
            record.number = Address;
            record.text = Text;
            record.subject = Subject;
            record.time = Date;
            record.read = IsRead;
            record.sendstate = IsFromMe ? SmsSendState.Send : SmsSendState.Receive;
            record.smstype = IsMadrid ? SmsType.Madrid : SmsType.SMS;
            record.IsRecovered = Deleted;
        }

        /// <summary>Makes a thread record (id GroupId) for the message's thread.</summary>
        public void Fill(IOSThreadRecord record)
        {
            record.id = GroupId;
            record.Ids.Add(GroupId);
            record.ismadrid = IsMadrid;
            record.time = Date;
            record.snippet = Text;
            record.read = true;
            record.numbers = new string[] { Address };
            record.IsRecovered = Deleted;
        }
    }
}
