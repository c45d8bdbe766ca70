/*
 * Presents the media categories the device supports as an ordered collection of category groups.
 * The constructor tests the device's SupportMediaType flags in a fixed order. For each flag that
 * is set, it adds a DeviceMediaLibraryGroupItem with a running index and a localized name. No
 * shown member changes the list afterwards. The other members hand out that list through its
 * count, indexer, copy and enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS {
#pragma warning disable 1570, 1584, 1591

    internal class DeviceMediaLibraryGroup : IMediaLibraryGroupCollection, System.Collections.ICollection, IEnumerable {
        private DeviceMediaLibrary library;

        private List<MediaLibraryGroup> mGroups = new List<MediaLibraryGroup>();

        public DeviceMediaLibraryGroup(DeviceMediaLibrary p) {
            library = p;

            List<MediaCategoryType> supports = new List<MediaCategoryType>();
            MediaCategoryType support = p.Device.DeviceInfo.SupportMediaType;
            // Flags are tested in this order, so items are indexed as Audio, Video, Podcast,
            // iTunesU, TVShow, MusicVideo, Audiobook, HomeVideo, with unsupported ones skipped.
            // Example: support of Audio, Podcast and HomeVideo gives those three indexes 0, 1 and
            // 2.
            if ((support & MediaCategoryType.Audio) == MediaCategoryType.Audio) {
                supports.Add(MediaCategoryType.Audio);
            } if ((support & MediaCategoryType.Video) == MediaCategoryType.Video) {
                supports.Add(MediaCategoryType.Video);
            } if ((support & MediaCategoryType.Podcast) == MediaCategoryType.Podcast) {
                supports.Add(MediaCategoryType.Podcast);
            } if ((support & MediaCategoryType.iTunesU) == MediaCategoryType.iTunesU) {
                supports.Add(MediaCategoryType.iTunesU);
            } if ((support & MediaCategoryType.TVShow) == MediaCategoryType.TVShow) {
                supports.Add(MediaCategoryType.TVShow);
            } if ((support & MediaCategoryType.MusicVideo) == MediaCategoryType.MusicVideo) {
                supports.Add(MediaCategoryType.MusicVideo);
            } if ((support & MediaCategoryType.Audiobook) == MediaCategoryType.Audiobook) {
                supports.Add(MediaCategoryType.Audiobook);
            } if ((support & MediaCategoryType.HomeVideo) == MediaCategoryType.HomeVideo) {
                supports.Add(MediaCategoryType.HomeVideo);
            }

            int index = 0;
            foreach (MediaCategoryType v in supports) {
                mGroups.Add(new DeviceMediaLibraryGroupItem(index++, GetName(v), v));
            }
        }

        /// <summary>
        /// Picks a resource module key and an instance key for the category, then asks
        /// LocalizedStrings for the text. A category not in the switch keeps an empty module key
        /// and gets an empty name without any lookup.
        /// </summary>
        private string GetName(MediaCategoryType type) {
            string name = string.Empty;
            string moduleName = string.Empty;
            string instanceName = string.Empty;

            switch (type) {
                case MediaCategoryType.Audio:
                    moduleName = "ResName_IPHONE_AUDIO";
                    instanceName = "ResValue_AUDIO_IOS";
                    break;
                case MediaCategoryType.Video:
                    moduleName = "ResName_IPHONE_VIDEO";
                    instanceName = "ResValue_TITLE_VIDEO";
                    break;
                case MediaCategoryType.Podcast:
                    moduleName = "ResName_IPHONE_PODCAST";
                    instanceName = "ResValue_TITLE_PODCAST";
                    break;
                case MediaCategoryType.Audiobook:
                    moduleName = "ResName_IPHONE_ABOOK";
                    instanceName = "ResValue_TITLE_ABOOK";
                    break;
                case MediaCategoryType.iTunesU:
                    moduleName = "ResName_IPHONE_ITUNESU";
                    instanceName = "ResValue_TITLE_ITUNESU";
                    break;
                case MediaCategoryType.MusicVideo:
                    moduleName = StringTable.Get(22072);
                    instanceName = StringTable.Get(22117);
                    break;
                case MediaCategoryType.TVShow:
                    moduleName = StringTable.Get(22138);
                    instanceName = StringTable.Get(22175);
                    break;
                case MediaCategoryType.HomeVideo:
                    moduleName = StringTable.Get(22188);
                    instanceName = StringTable.Get(22233);
                    break;
            }
            if (!string.IsNullOrEmpty(moduleName)) {
                name = LocalizedStrings.GetString(moduleName, instanceName);
            }
            return name;
        }

        /// <summary>
        /// Uses List.Contains, so matching follows the Equals of MediaLibraryGroup.
        /// </summary>
        public bool Contains(MediaLibraryGroup group) {
            return mGroups.Contains(group);
        }

        #region IEnumerable Members

        public int Count {
            get { return this.mGroups.Count; }
        }

        public MediaLibraryGroup this[int index] {
            get { return this.mGroups[index]; }
        }

        public void CopyTo(Array array, int index) {
            ((ICollection)this.mGroups).CopyTo(array, index);
        }

        /// <summary>
        /// Always reports true, and SyncRoot returns the inner list, for callers that lock on it.
        /// </summary>
        public bool IsSynchronized {
            get { return true; }
        }

        public object SyncRoot {
            get { return this.mGroups; }
        }

        #endregion

        public IEnumerator GetEnumerator() {
            return this.mGroups.GetEnumerator();
        }
    }
}
