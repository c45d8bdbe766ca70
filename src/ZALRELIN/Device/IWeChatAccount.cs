using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// WeChat account signed in on the device.
    /// </summary>
    public interface IWeChatAccount
    {
        string Id { get; }
        string Name { get; }
        string PhoneNumber { get; }
    }
}
