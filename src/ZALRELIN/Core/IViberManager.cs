using ZALRELIN.Device;

namespace ZALRELIN.Core
{
    /// <summary>
    /// Reads the Viber chats and calls of the device.
    /// </summary>
    public interface IViberManager : IMsgResManager
    {
        IViberCallLogList CallLogs { get; }
    }
}
