using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// WeChat contact row (Friend table).
    /// </summary>
    public class BaseWeChatContactRecord : DataRecord
    {
        public int id;
        public string wechatid;
        public string username;
        public string name;
        public WechatContactType type;
        public int flag;
        public string encodename;
        public string[] headimages;
        public string alias;
        public string description;
    }
}
