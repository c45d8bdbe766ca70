/*
 * Builds a list of the media categories the device reports as supported, each with a display title
 * and a sequential id. The constructor reads the device's SupportedMediaCategories flags and tests
 * them in a fixed order. Each match is wrapped in a MediaCategory whose title comes from
 * LocalizationCategoryTitle. Only the constructor writes to the internal list; the collection
 * members just read it. MediaCategory holds id, title and type, set once in its constructor and
 * exposed through getters only.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using WUL.Localization;

namespace ZALRELIN.Device.IOS
{
    internal class MediaCategoryList : IMediaCategoryList
    {
        /// <summary>
        /// Filled only in the constructor; ids start at 0 and rise by one per added entry, so a
        /// category's position here equals its Id.
        /// </summary>
        private List<IMediaCategory> categorys = new List<IMediaCategory>();
        private MediaManager mediaMgr;
        public MediaCategoryList(MediaManager mediaMgr)
        {
            this.mediaMgr = mediaMgr;

            List<MediaCategoryType> cateTypes = new List<MediaCategoryType>();

            // The supported categories arrive as one combined flag value, and each test below
            // pulls out a single category. The order of the tests, not the enum values, sets list
            // order and ids. For example, a device reporting Music, Podcast and Ringtone yields
            // Music=0, Podcast=1, Ringtone=2.
            MediaCategoryType types = mediaMgr.Device.DeviceInfo.SupportedMediaCategories;
            if ((types & MediaCategoryType.Music) == MediaCategoryType.Music)
            {
                cateTypes.Add(MediaCategoryType.Music);
            }

            if ((types & MediaCategoryType.Movie) == MediaCategoryType.Movie)
            {
                cateTypes.Add(MediaCategoryType.Movie);
            }
            if ((types & MediaCategoryType.Podcast) == MediaCategoryType.Podcast)
            {
                cateTypes.Add(MediaCategoryType.Podcast);
            }

            if ((types & MediaCategoryType.iTunesU) == MediaCategoryType.iTunesU)
            {
                cateTypes.Add(MediaCategoryType.iTunesU);
            }

            if ((types & MediaCategoryType.TVShow) == MediaCategoryType.TVShow)
            {
                cateTypes.Add(MediaCategoryType.TVShow);
            }

            if ((types & MediaCategoryType.MusicVideo) == MediaCategoryType.MusicVideo)
            {
                cateTypes.Add(MediaCategoryType.MusicVideo);
            }

            if ((types & MediaCategoryType.AudioBook) == MediaCategoryType.AudioBook)
            {
                cateTypes.Add(MediaCategoryType.AudioBook);
            }

            if ((types & MediaCategoryType.HomeVideo) == MediaCategoryType.HomeVideo)
            {
                cateTypes.Add(MediaCategoryType.HomeVideo);
            }

            if ((types & MediaCategoryType.Ringtone) == MediaCategoryType.Ringtone)
            {
                cateTypes.Add(MediaCategoryType.Ringtone);
            }

            if ((types & MediaCategoryType.VoiceMemo) == MediaCategoryType.VoiceMemo)
            {
                cateTypes.Add(MediaCategoryType.VoiceMemo);
            }

            int id = 0;
            foreach (MediaCategoryType category in cateTypes)
            {
                // id++ passes the current value and then increments, so the first kept category
                // gets 0 and no id is skipped.
                categorys.Add(new MediaCategory(id++, LocalizationCategoryTitle(category), category));
            }
        }

        /// <summary>
        /// Picks a text key and an English fallback for the category, passes both to ML.GetText and
        /// returns its result. The switch covers the same ten types the constructor tests.
        /// </summary>
        private string LocalizationCategoryTitle(MediaCategoryType category)
        {
            string title = string.Empty;

            string keyName = string.Empty;
            string defValue = string.Empty;
            switch (category)
            {
                case MediaCategoryType.Music:
                    keyName = "INF_MusicCategory";
                    defValue = "Music";
                    break;
                case MediaCategoryType.Movie:
                    keyName = "INF_MovieCategory";
                    defValue = "Movies";
                    break;
                case MediaCategoryType.Podcast:
                    keyName = "INF_PodcastCategory";
                    defValue = "Podcasts";
                    break;
                case MediaCategoryType.AudioBook:
                    keyName = "INF_AudioBookCategory";
                    defValue = "Audiobooks";
                    break;
                case MediaCategoryType.iTunesU:
                    keyName = "INF_iTunesUCategory";
                    defValue = "iTunes U";
                    break;
                case MediaCategoryType.MusicVideo:
                    keyName = "INF_MusicVideoCategory";
                    defValue = "Music Videos";
                    break;
                case MediaCategoryType.TVShow:
                    keyName = "INF_TVShowCategory";
                    defValue = "TV Shows";
                    break;
                case MediaCategoryType.HomeVideo:
                    keyName = "INF_HomeVideosCategory";
                    defValue = "Home Videos";
                    break;
                case MediaCategoryType.Ringtone:
                    keyName = "INF_TonesCategory";
                    defValue = "Ringtones";
                    break;
                case MediaCategoryType.VoiceMemo:
                    keyName = "INF_RecordingCategory";
                    defValue = "Recordings";
                    break;
            }

            // A type not matched by the switch leaves keyName empty, so the lookup is skipped and
            // an empty title is returned.
            if (!string.IsNullOrEmpty(keyName))
            {
                title = ML.GetText(keyName, defValue);
            }

            return title;
        }

        #region IMediaCategoryList Members
        /// <summary>
        /// MediaCategory does not override Equals, so this matches only the same instance, not
        /// another object with equal id, title and type.
        /// </summary>
        public bool Contains(IMediaCategory value)
        {
            return categorys.Contains(value);
        }

        /// <summary>
        /// Because positions equal ids, indexing by a category's Id returns that category; an index
        /// outside 0..Count-1 throws as the List indexer does.
        /// </summary>
        public IMediaCategory this[int index]
        {
            get { return categorys[index]; }
        }

        #endregion

        #region ICollection Members

        /// <summary>
        /// Goes through the list's non-generic ICollection.CopyTo so an untyped Array can be
        /// filled.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            ((ICollection)categorys).CopyTo(array, index);
        }

        public int Count
        {
            get { return categorys.Count; }
        }

        public bool IsSynchronized
        {
            get { return true; }
        }

        /// <summary>
        /// Hands out the internal list itself, so anyone locking SyncRoot locks the same object.
        /// </summary>
        public object SyncRoot
        {
            get { return categorys; }
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns the list's own enumerator as a non-generic IEnumerator, yielding categories in
        /// id order.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return categorys.GetEnumerator();
        }

        #endregion
    }

    /// <summary>
    /// Plain holder of one category's id, title and type; all three are fixed at construction and
    /// have no setters.
    /// </summary>
    internal class MediaCategory : IMediaCategory
    {
        private int id;
        private string title;
        private MediaCategoryType category;
        public MediaCategory(int id, string title, MediaCategoryType category)
        {
            this.id = id;
            this.title = title;
            this.category = category;
        }
        #region IMediaCategory Members

        public int Id
        {
            get { return id;}
        }

        public string Title
        {
            get { return title; }
        }

        public MediaCategoryType CategoryType
        {
            get { return category; }
        }


        #endregion
    }

}
