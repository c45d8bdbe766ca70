/*
 * Metadata field keys numbered 0 to 29, plus six Obsolete aliases that reuse existing values. Name
 * equals Title (0), Comments equals Comment (5), Kind equals LocationKind (4), Writer equals
 * Composer (7), Show equals SeriesName (13) and EpisodeNumber equals EpisodeId (14). Because
 * values repeat, ToString on 0 may give either Title or Name, so store the integer rather than the
 * name.
 */
using System;
namespace A {
    public enum MetadataKind : int {
        Title = 0,
        Artist = 1,
        Album = 2,
        Genre = 3,
        LocationKind = 4,
        Comment = 5,
        AlbumArtist = 6,
        Composer = 7,
        Grouping = 8,
        Description = 9,
        LongDescription = 10,
        Lyrics = 11,
        Copyright = 12,
        SeriesName = 13,
        EpisodeId = 14,
        SortTitle = 15,
        SortArtist = 16,
        SortAlbum = 17,
        SortAlbumArtist = 18,
        SortComposer = 19,
        SortSeriesName = 20,
        Category = 21,
        Keywords = 22,
        PodcastUrl = 23,
        NetworkName = 24,
        ContentRating = 25,
        Director = 26,
        Producer = 27,
        Studio = 28,
        Location = 29,
        [Obsolete("Use Title Instead.")]
        Name = 0,
        [Obsolete("Use Comment Instead.")]
        Comments = 5,
        [Obsolete("Use LocationKind Instead.")]
        Kind = 4,
        [Obsolete("Use Composer Instead.")]
        Writer = 7,
        [Obsolete("Use SeriesName Instead.")]
        Show = 13,
        [Obsolete("Use EpisodeId Instead.")]
        EpisodeNumber = 14
    }
}
