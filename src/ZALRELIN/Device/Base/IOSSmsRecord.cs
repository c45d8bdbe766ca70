using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Row of a text message of sms.db: who, what, when, its kind and send state, and its thread.
    /// </summary>
    public class IOSSmsRecord : DataRecord
    {
        public int id;
        public string guid;
        /// <summary>Number of the other side.</summary>
        public string number;
        public string subject;
        public string text;
        public SmsType smstype;
        public DateTime time;
        public DateTime readTime;
        public DateTime deliveredTime;
        public SmsSendState sendstate;
        public int error;
        public bool read;
        public bool locked;
        public int contactid;
        /// <summary>Row id of the thread (chat or group) of the message.</summary>
        public int chat_id = -1;
        /// <summary>Row id of the handle (number) of an iMessage database.</summary>
        public int handle_id;
        public string mimeType;
        public byte[] payload;
        public byte[] attachmentInfo;
        public byte[] attributedBody;
    }
}
