namespace ZALRELIN.Device
{
    /// <summary>
    /// Reads the Viber chats and calls of the device.
    /// </summary>
    public interface IViberManager : IMsgResManager
    {
        IViberCallLogList CallLogs { get; }
    }
}
