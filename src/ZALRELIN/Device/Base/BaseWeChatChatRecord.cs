using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// WeChat chat row: chat id (user name of the partner or chat room), unread count, head images and the raw resource columns.
    /// </summary>
    public class BaseWeChatChatRecord : BaseMsgThreadRecord
    {
        public string id;
        public int unreadcount;
        public string strres;
        public byte[] byres;
        public string[] chatImage;
    }
}
