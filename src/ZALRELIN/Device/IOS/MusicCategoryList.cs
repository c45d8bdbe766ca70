namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The artists, albums or genres of a media library manager.
    /// </summary>
    internal class MusicCategoryList : DataItemList<MusicCategory, IAudioCategory>, IAudioCategoryList
    {
    }
}
