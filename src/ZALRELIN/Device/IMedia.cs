namespace ZALRELIN.Device
{
    /// <summary>
    /// A media file of the device (music, video, ringtone, recording, ...).
    /// </summary>
    public interface IMedia : IDataItem
    {
        MediaCategoryType Category { get; }
    }
}
