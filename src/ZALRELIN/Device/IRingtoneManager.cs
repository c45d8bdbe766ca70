namespace ZALRELIN.Device
{
    /// <summary>
    /// Manages the ringtones of the device.
    /// </summary>
    public interface IRingtoneManager
    {
        IRingtoneList Ringtones { get; }
    }
}
