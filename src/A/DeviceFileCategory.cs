/*
 * Device content categories numbered without gaps from Music (0) to Other (25), with Unknown at -1
 * below them. Casting an int outside -1..25, such as 26, gives a value with no name, so check the
 * range before casting.
 */
namespace A {
    internal enum DeviceFileCategory : int {
        Unknown = -1,
        Music = 0,
        Movie = 1,
        TvShow = 2,
        MusicVideo = 3,
        Podcast = 4,
        VideoPodcast = 5,
        Audiobook = 6,
        ITunesU = 7,
        Ringtone = 8,
        VoiceMemo = 9,
        HomeVideo = 10,
        Photo = 11,
        PhotoAlbum = 12,
        Book = 13,
        Pdf = 14,
        Application = 15,
        Contact = 16,
        Message = 17,
        Note = 18,
        Calendar = 19,
        Bookmark = 20,
        CallHistory = 21,
        Voicemail = 22,
        Reminder = 23,
        Playlist = 24,
        Other = 25
    }
}
