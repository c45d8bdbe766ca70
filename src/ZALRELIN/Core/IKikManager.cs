using ZALRELIN.Device;

namespace ZALRELIN.Core
{
    /// <summary>
    /// Reads the Kik chats of the device.
    /// </summary>
    public interface IKikManager : IMsgResManager
    {
        IKikAccount Account { get; }
    }
}
