/*
 * Holds numeric codes, several of which are parameter types of the iTunesCDB COM methods
 * (HashVersion, iTunesCDBVersion, DevType, ListType), so member values, not names, are what reach
 * native code.
 */
namespace ZALRELIN.Device.IOS.Interop
{
    /// <summary>
    /// Write and GetCBKSize take this choice as a plain int, so declaration order fixes the
    /// numbers: Hash58 is 0 and NoHash is 3.
    /// </summary>
    internal enum HashVersion
    {
        Hash58,
        Hash72,
        HashAB,
        NoHash
    }

    internal enum iTunesCDBVersion
    {
        iPod = 1,
        iOS = 1000
    }

    internal enum DevType
    {
        None = 0,
        Nano7 = 1,
        Nano6 = 2,
        Nano5 = 3,
        Classic = 4,
        Shuffle = 5,
        IOS5 = 6,
        IOS6 = 7,
        IOS7 = 8,
        IOS8 = 9,
        IOS9 = 10
    }

    internal enum MediaExtension
    {
        /// <summary>
        /// Packs four characters big-endian into one int: 'M','P','3',' ' gives 0x4D503320.
        /// </summary>
        MP3 = ('M' << 24) + ('P' << 16) + ('3' << 8) + ' ',
        MP4 = ('M' << 24) + ('P' << 16) + ('4' << 8) + ' ',
    }

    internal enum ListType
    {
        Media = 1,
        AudioBook = 6,
    }

    /// <summary>
    /// Values are explicit and non-contiguous (7 and 9 to 11 absent); casting another number yields
    /// an unnamed value rather than failing.
    /// </summary>
    public enum CDBMediaTagType
    {
        Title = 1,
        Path = 2,
        Album = 3,
        Artist = 4,
        Genre = 5,
        MediaKind = 6,
        Cantor = 8,
        Composer = 12,
        Description = 18,
        AlbumArtist = 22,
    }

    public enum CDBMediaCategoryType
    {
        Music = 1,
        Movie = 2,
        AudioPodcast = 4,
        VideoPodcast = 6,
        AudioBook = 8,
        AudioiTunesU = 0x200001,
        VideoiTunesU = 0x200002,
        MusicVideo = 32,
        TVShow = 64,
        HomeVideos = 1024,
        Tones = 16384,
        VoiceMemos = 1048577,
    }

    public enum CDBMediaHeadSign
    {
        Id,
        TrackNumber,
        Year,
        PlayCount
    }
}
