namespace ZALRELIN.Device
{
    /// <summary>
    /// Reads the WhatsApp chats of the device.
    /// </summary>
    public interface IWhatsappManager : IMsgResManager
    {
    }
}
