using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// WeChat contacts.
    /// </summary>
    public interface IWeChatContactItemList
    {
        IWeChatContactItem Add(string wechatId, string userName, WechatContactType type, int flag, string encodeName);
        IWeChatContactItem Find(string wechatId);
    }
}
