namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The music of the device: songs and audiobooks. They are read and saved with the rest of
    /// the library by the device's media manager, so this manager keeps no list of its own and
    /// finds its media in the media manager's list.
    /// </summary>
    internal class MusicManager : MediaManageBase, IMusicManager
    {
        /// <summary>
        /// The audio file types the music library takes (the audio part of the media manager's
        /// list). The array is shared and returned without a copy.
        /// </summary>
        internal static string[] supportFileExtensions = new string[]{
            "m4p", "mp3", "m4a", "aac", "wav", "aif", "m4r", "m4b", "alac"};

        public MusicManager(IOSDevice device)
            : base(device)
        {
        }

        /// <summary>
        /// The song or audiobook with the given id in the device library, or null (also for a
        /// media of another category with that id).
        /// </summary>
        public override PlayableMedia FindMedia(long mediaId)
        {
            MediaManager mediaManager = this.device.MediaManager as MediaManager;
            if (mediaManager == null)
            {
                return null;
            }
            PlayableMedia media = mediaManager.FindMedia(mediaId);
            if (media != null && (media.Category == MediaCategoryType.Music || media.Category == MediaCategoryType.AudioBook))
            {
                return media;
            }
            return null;
        }
    }
}
