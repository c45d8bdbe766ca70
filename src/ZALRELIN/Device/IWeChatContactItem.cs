using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// WeChat contact.
    /// </summary>
    public interface IWeChatContactItem
    {
        string WeChatId { get; }
        string UserName { get; }
        WechatContactType Type { get; }
        int CertificationFlag { get; }
        string EncodeUserName { get; }
        string[] HeadImages { get; }
        string Alias { get; }
        string Description { get; }
    }
}
