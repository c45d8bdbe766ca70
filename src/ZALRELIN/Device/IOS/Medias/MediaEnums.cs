namespace ZALRELIN.Device.IOS.Medias
{
    /// <summary>
    /// Values differ from DistinguishedKind for the same category, for example Music is 2 here and
    /// 5 there.
    /// </summary>
    internal enum AudioCategoryKind
    {
        /// <summary>
        /// A category whose kind the library has not told (a category made from a media row);
        /// Normal names the same value.
        /// </summary>
        None = 0,
        Normal = None,
        Music = 2,
        Podcast = 3,
        TVShow = 5,
        Tones = 6,
        iTunesU = 7
    }

    /// <summary>
    /// Values are not contiguous, so do not use them as an array index.
    /// </summary>
    internal enum DistinguishedKind
    {
        None = 0,
        Movie = 2,
        TVShow = 3,
        Book = 4,
        Music = 5,
        Tones = 6,
        Rent = 7,
        Audiobook = 8,
        Podcast = 11,
        Genius = 26,
        MusicVideo = 32,
        iTunesU = 34,
        RecentAdd = 204,
        RecentPlay = 203,
        Favorite = 201,
        Classic = 206,
    }
}
