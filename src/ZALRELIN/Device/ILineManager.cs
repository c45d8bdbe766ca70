namespace ZALRELIN.Device
{
    /// <summary>
    /// Reads the LINE chats of the device.
    /// </summary>
    public interface ILineManager : IMsgResManager
    {
    }
}
