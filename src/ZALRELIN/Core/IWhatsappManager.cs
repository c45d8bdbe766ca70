using ZALRELIN.Device;

namespace ZALRELIN.Core
{
    /// <summary>
    /// Reads the WhatsApp chats of the device.
    /// </summary>
    public interface IWhatsappManager : IMsgResManager
    {
    }
}
