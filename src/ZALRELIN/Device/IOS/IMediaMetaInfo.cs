/*
 * Describes a media track's editable metadata on top of IBaseMetaInfo, plus a bag of string values
 * keyed by MediaPropertyKind that Properties exposes. MediaErrorCode holds two damage codes.
 * MediaPropertyKind names each property key. Several of its members are obsolete aliases that
 * share a value with their replacement, so old and new names stay interchangeable at the numeric
 * level.
 */
using System;
using System.Collections;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS
{
    public interface IMediaMetaInfo : IBaseMetaInfo
    {
        string AlbumArtist { get; set; }
        bool Compilation { get; set; }
        int PlayCountUser { get; set; }
        int PlayCountRecent { get; set; }
        int SampleRate { get; set; }
        int Bitrate { get; set; }
        int BPM { get; set; }
        int TrackNumber { get; set; }
        int TrackCount { get; set; }
        int DiscNumber { get; set; }
        int DiscCount { get; set; }
        int EpisodeNumber { get; set; }
        int Rating { get; set; }
        int SkipCountUser { get; set; }
        int SkipCountRecent { get; set; }
        int Volume { get; set; }
        DateTime PurchasedDate { get; set; }
        int Season { get; set; }
        DateTime ReleasedDate { get; set; }
        DateTime LastPlayDate { get; set; }
        DateTime LastSkipDate { get; set; }
        int MediaKind { get; set; }
        int AlbumRating { get; set; }
        int SkipWhenShuffling { get; set; }
        int RememberPlaybackPosition { get; set; }
        string Description { get; set; }
        string Composer { get; set; }
        bool HasArtwork { get; }
        /// <summary>
        /// Get-only, so callers change entries through the returned dictionary rather than by
        /// replacing it.
        /// </summary>
        IMediaPropertyDictionary Properties { get; }
    }

    /// <summary>
    /// Both values include the 0x00010000 bit, so HasFlag(MediaDBDamaged) on iTunesCDBDamaged alone
    /// is false (0x00010002 &amp; 0x00010001 = 0x00010000), while the two combined give 0x00010003.
    /// </summary>
    [Flags]
    public enum MediaErrorCode
    {
        MediaDBDamaged = 0x00010001,
        iTunesCDBDamaged = 0x00010002
    }

    /// <summary>
    /// Members are numbered implicitly, and each obsolete alias copies the value before it, so
    /// numbering resumes from there: Title and Name are 0, Album 1, LocationKind and Kind 4,
    /// Comment 5. Inserting a member shifts every later value. A switch cannot list an alias beside
    /// its target because their values collide.
    /// </summary>
    public enum MediaPropertyKind
    {
        Title,
        [Obsolete("Use Title Instead.")]
        Name = Title,
        Album,
        Artist,
        Genre,
        LocationKind,
        [Obsolete("Use LocationKind Instead.")]
        Kind = LocationKind,
        Comment,
        [Obsolete("Use Comment Instead.")]
        Comments = Comment,
        Category,
        Composer,
        [Obsolete("Use Composer Instead.")]
        Composers = Composer,
        Grouping,
        Description,
        DownloadURL,
        iTunesSummary,
        iTunesPodcastKeywords,
        SeriesName,
        [Obsolete("Use SeriesName Instead.")]
        Series = SeriesName,
        EpisodeId,
        [Obsolete("Use EpisodeId Instead.")]
        Episode = EpisodeId,
        AlbumArtist,
        iTunesRating,
        AssetInfo,
        SortName,
        SortAlbum,
        SortArtist,
        SortAlbumArtist,
        Copyright,
        VersionName,
        PackageName,
        SortComposer,
        SortSeries,
        PodcastURL,
        Flavor,
        FeedURL,
        /// <summary>
        /// The location of the file on the device.
        /// </summary>
        Path
    };

    public interface IMediaPropertyDictionary : ICollection
    {
        ICollection Keys { get; }
        ICollection Values { get; }
        string this[MediaPropertyKind key]
        {
            get;
            set;
        }
        bool TryGetValue(MediaPropertyKind key, out string value);
        void Add(MediaPropertyKind kind, string value);
        bool Contains(MediaPropertyKind key);
        /// <summary>
        /// Redeclares GetEnumerator to return IDictionaryEnumerator, whose Key and Value give each
        /// entry; the ICollection version stays reachable only through a cast.
        /// </summary>
        new IDictionaryEnumerator GetEnumerator();
        void Remove(MediaPropertyKind key);
    }
}
