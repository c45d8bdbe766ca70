using System;

namespace ZALRELIN.Device.IOS.WeChat
{
    /// <summary>
    /// Writes changes of the WeChat threads back to the WeChat databases. Each call returns the
    /// number of rows changed.
    /// </summary>
    internal interface IWeChatMsgDB : IDisposable
    {
        int UpdateThread(WeChatThread thread);
        int ClearAll();
    }
}
