using System;
using System.Collections.Generic;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.WeChat
{
    /// <summary>
    /// The WeChat contacts (friends, chat rooms and official accounts) of one account.
    /// </summary>
    internal interface IWeChatContactDB : IDisposable
    {
        bool Exists { get; }
        int GetContactCount();
        IEnumerable<BaseWeChatContactRecord> GetItems();
    }
}
