/*
 * Holds one media category group: its position in the group list, its localized display name and
 * its category. All three are set at construction by DeviceMediaLibraryGroup and never changed
 * afterwards.
 */
namespace ZALRELIN.Device.IOS {
#pragma warning disable 1570, 1584, 1591

    internal class DeviceMediaLibraryGroupItem : MediaLibraryGroup, IMediaLibraryItem {
        private int index;
        private string name;
        private MediaCategoryType type;

        public DeviceMediaLibraryGroupItem(int index, string name, MediaCategoryType type) {
            this.index = index;
            this.name = name;
            this.type = type;
        }

        #region IXXXTrack Members

        public int Index {
            get { return this.index; }
        }

        public string GroupName {
            get { return this.name; }
        }

        public MediaCategoryType CategoryType {
            get { return this.type; }
        }

        #endregion
    }
}
