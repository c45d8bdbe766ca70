using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Category of a media item in the device's media library, one bit a category so that a
    /// request names a set of them. Names that mean the same category share its value (Audio and
    /// Music, Video and Movie, Audiobook and AudioBook, Voice and VoiceMemo). iTunesU covers both
    /// its bits, of which ITunesUCourse is one; VideoAudio (the same as PlayableMask) is every
    /// category the media library database holds.
    /// </summary>
    [Flags]
    public enum MediaCategoryType
    {
        None = 0,
        Undefined = None,
        Music = 0x1,
        Audio = Music,
        MctMusic = Music,
        Podcast = 0x2,
        AudioBook = 0x4,
        Audiobook = AudioBook,
        Ringtone = 0x8,
        VoiceMemo = 0x10,
        Voice = VoiceMemo,
        Recording = 0x20,
        Image = 0x40,
        Photo = Image,
        Software = 0x80,
        Movie = 0x100,
        Video = Movie,
        ITunesUCourse = 0x200,
        iTunesU = 0x400 | ITunesUCourse,
        Book = 0x800,
        Application = 0x1000,
        MusicVideo = 0x2000,
        TVShow = 0x4000,
        HomeVideo = 0x8000,
        TVShowRental = 0x10000,
        Custom = 0x20000,
        VideoAudio = Music | Podcast | AudioBook | Movie | iTunesU | MusicVideo | TVShow | HomeVideo,
        PlayableMask = VideoAudio,
    }
}
