namespace ZALRELIN.Device.IOS.COM
{
    /// <summary>
    /// Indicates a kind of IOS's media type
    /// </summary>
    public enum MediaType
    {
        /// <summary>
        /// indicates all of DataBaseTrack
        /// </summary>
        All = 0x00000000,

        /// <summary>
        /// indicates DataBaseTrack is a music.
        /// </summary>
        Music = 0x00000001,

        /// <summary>
        /// indicates DataBaseTrack is 1 video or several videos
        /// </summary>
        Movie = 0x00000002,

        /// <summary>
        /// indicates DataBaseTrack is a audio podcast.
        /// </summary>
        Podcast = 0x00000004,

        /// <summary>
        /// indicates DataBaseTrack is a video podcast.
        /// </summary>
        VideoPodcast = 0x00000006,

        /// <summary>
        /// indicates DataBaseTrack is an audio book.
        /// </summary>
        Audiobook = 0x00000008,

        /// <summary>
        /// indicates DataBaseTrack is an my video.
        /// </summary>
        MusicVideo = 0x00000020,

        /// <summary>
        /// indicates DataBaseTrack is a TV show
        /// </summary>
        TVShow = 0x00000040,

        /// <summary>
        /// indicates DataBaseTrack is a unknown.
        /// </summary>
        TVShowEx = 0x00000060,

        /// <summary>
        /// No one knows what this is.  DNM.
        /// </summary>
        Unknown = 0x00002004,

        /// <summary>
        /// indicates DataBaseTrack.
        /// </summary>
        VideoPodcastEx = 0x00002006,

        /// <summary>
        /// No one knows what this is.  DNM.
        /// </summary>
        Unknown1 = 0x00202001,

        /// <summary>
        /// indicates epub
        /// </summary>
        Epub = 0x00400000,

        /// <summary>
        /// indicates pdf
        /// </summary>
        PDF = 0x00800000,

        /// <summary>
        /// indicates DataBaseTrack is a ringtone.
        /// </summary>
        Ringtones = 0x00004000
    }

    /// <summary>
    /// Each value packs four ASCII bytes, the extension text plus a trailing space.
    /// </summary>
    public enum MediaExtension
    {
        MP3 = 0x4D503320,
        MP4 = 0x4D503420,
    }
}
