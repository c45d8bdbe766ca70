/*
 * Plain data holders for SMS threads, messages and attachments: public fields only, with no
 * methods or validation. A message carries a threadId field and an attachments array; each
 * attachment carries an smsDBItemId field.
 */
using System;

namespace ZALRELIN.Device.IOS
{
    public class SmsDBThread
    {
        public int id;
        public int messageCount;
        public string ChatRoomName;
        public int unReadCount;
        public bool allRead;
        public string snippet;
        public DateTime time;
        public string[] numbers;
        public string displayName;
        public SmsDBServiceType service;
        public SmsDBSendState lastState;
        public int[] otherIdArr;
    }

    public class SmsDBItem
    {
        public int id;
        public string number;
        public string body;
        public SmsDBType smsType;
        public DateTime time;
        public SmsDBSendState sendState;
        public SmsDBServiceType service;
        public int threadId;
        public bool locked;
        public bool read;
        public AttachmentDBItem[] attachments;
    }

    public class AttachmentDBItem
    {
        /// <summary>
        /// Typed object, so comparing two ids with == tests reference identity; boxed numbers need
        /// Equals to compare by value.
        /// </summary>
        public object id;
        public int smsDBItemId;
        public AttachmentDBItemType type;
        public string filename;
        public string location;
        public string mimeType;
        public string value;
    }
}
