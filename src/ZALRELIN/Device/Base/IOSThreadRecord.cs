using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Row of a text message thread of sms.db: a chat (iMessage) or a group (SMS), with its
    /// members' numbers, its last message and the account it uses.
    /// </summary>
    public class IOSThreadRecord : DataRecord
    {
        public int id;
        /// <summary>Row ids of the chat and group rows the thread is made of.</summary>
        public List<int> Ids = new List<int>();
        public DateTime time;
        public string snippet;
        public int msgcount;
        public int unreadcount;
        public bool read;
        /// <summary>True for an iMessage (Madrid) chat.</summary>
        public bool ismadrid;
        public string roomName;
        public string displayname;
        public string chatId;
        /// <summary>Guid of the chat.</summary>
        public string group_id;
        public string accountId;
        public string accountLogin;
        public SmsSendState laststate;
        public MsgNumberInfoList numberInfos = new MsgNumberInfoList();

        /// <summary>
        /// The members' numbers; setting them replaces the members.
        /// </summary>
        public string[] numbers
        {
            get { return numberInfos.ToNumbers(); }
            set
            {
                numberInfos.Clear();
                numberInfos.Add(value);
            }
        }

        /// <summary>
        /// Copy with its own lists of ids and numbers.
        /// </summary>
        public override object Clone()
        {
            IOSThreadRecord copy = (IOSThreadRecord)base.Clone();
            copy.Ids = new List<int>(Ids);
            copy.numberInfos = new MsgNumberInfoList();
            copy.numberInfos.AddRange(numberInfos);
            return copy;
        }
    }
}
