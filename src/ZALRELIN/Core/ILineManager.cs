using ZALRELIN.Device;

namespace ZALRELIN.Core
{
    /// <summary>
    /// Reads the LINE chats of the device.
    /// </summary>
    public interface ILineManager : IMsgResManager
    {
    }
}
