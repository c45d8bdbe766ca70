namespace ZALRELIN.Device
{
    /// <summary>
    /// Reads the Kik chats of the device.
    /// </summary>
    public interface IKikManager : IMsgResManager
    {
        IKikAccount Account { get; }
    }
}
