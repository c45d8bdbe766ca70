/*
 * Editable metadata for one media track: dates, counters, rating, file details, track and disc
 * numbering, timing values and a separate metadata collection. Every property has a setter except
 * IsProtected and Metadata, which are read-only; the entries in Metadata are changed through
 * IMetadataCollection's own members.
 */
using System;
namespace A {
    public interface IMediaTrackInfo : BJH {
        DateTime DateAdded {
            get;
            set;
        }
        int Year {
            get;
            set;
        }
        DateTime DateModified {
            get;
            set;
        }
        DateTime LastPlayed {
            get;
            set;
        }
        DateTime LastSkipped {
            get;
            set;
        }
        int PlayCount {
            get;
            set;
        }
        int SkipCount {
            get;
            set;
        }
        int Rating {
            get;
            set;
        }
        int BeatsPerMinute {
            get;
            set;
        }
        string FilePath {
            get;
            set;
        }
        string FileKind {
            get;
            set;
        }
        string Extension {
            get;
            set;
        }
        /// <summary>
        /// TrackNumber and TrackCount are independent ints, so nothing here keeps TrackNumber at or
        /// below TrackCount. DiscNumber and DiscCount are the same.
        /// </summary>
        int TrackNumber {
            get;
            set;
        }
        bool IsCompilation {
            get;
            set;
        }
        int TrackCount {
            get;
            set;
        }
        int DiscNumber {
            get;
            set;
        }
        int DiscCount {
            get;
            set;
        }
        int Duration {
            get;
            set;
        }
        int BitRate {
            get;
            set;
        }
        int SampleRate {
            get;
            set;
        }
        /// <summary>
        /// FileSize is an int, so the largest value it can carry is 2,147,483,647.
        /// </summary>
        int FileSize {
            get;
            set;
        }
        int SeasonNumber {
            get;
            set;
        }
        int EpisodeNumber {
            get;
            set;
        }
        int StartTime {
            get;
            set;
        }
        int StopTime {
            get;
            set;
        }
        int VolumeAdjustment {
            get;
            set;
        }
        int MediaKind {
            get;
            set;
        }
        bool IsProtected {
            get;
        }
        IMetadataCollection Metadata {
            get;
        }
    }
}
