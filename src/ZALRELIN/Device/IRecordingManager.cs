namespace ZALRELIN.Device
{
    /// <summary>
    /// Manages the voice memos of the device.
    /// </summary>
    public interface IRecordingManager
    {
        IRecordingList Recordings { get; }
    }
}
