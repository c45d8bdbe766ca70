/*
 * Describes one rubbish entry by name, path, size, type and ignore state, either built empty or
 * copied from an AppItemInfo. Lists of these entries are what AppRubbishItem recounts when ignore
 * types change.
 */
using System.Diagnostics;

namespace ZALRELIN.Device.IOS
{
    public class RubbishFileInfo: IRubbishFileInfo
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private AppItemInfo _sourceData;

        /// <summary>
        /// Empty entries default to the camera type and the Unknow ignore state, and have no icon
        /// or source app.
        /// </summary>
        public RubbishFileInfo()
        {
            _FilePath = string.Empty;
            _FileSize = 0;
            _FileName = string.Empty;
            _fileType = RubbishFileType.camera;
            _ignoreType = AppIgnoreType.Unknow;
        }

        /// <summary>
        /// Reads the app's name, path, size and icon once, so later reassignment of those app
        /// fields does not update this entry; the app itself is kept as SourceData and the type is
        /// set to app.
        /// </summary>
        public RubbishFileInfo(AppItemInfo appItem)
        {
            SourceData = appItem;
            FileName = appItem.DisplayName;
            FilePath = appItem.Path;
            FileSize = appItem.AppSize;
            this.FileType = RubbishFileType.app; ;
            this.IgnoreType = AppIgnoreType.Unknow;
            _icon = appItem.Icon;
        }

        private string _FileName;
        public string FileName
        {
            get { return _FileName; }
            set { _FileName = value; }
        }

        private long _FileSize;
        public long FileSize
        {
            get { return _FileSize; }
            set { _FileSize = value; }
        }

        private string _FilePath;
        public string FilePath
        {
            get { return _FilePath; }
            set { _FilePath = value; }
        }

        private RubbishFileType _fileType;
        public RubbishFileType FileType
        {
            get { return _fileType; }
            set { _fileType = value; }
        }

        private AppIgnoreType _ignoreType;
        public AppIgnoreType IgnoreType
        {
            get { return _ignoreType; }
            set { _ignoreType = value; }
        }

        private System.Drawing.Bitmap _icon;
        public System.Drawing.Bitmap AppIcon
        {
            get { return _icon; }
        }

        /// <summary>
        /// Settable only inside this class, so the source app is fixed by the constructor.
        /// </summary>
        internal AppItemInfo SourceData
        {
            get { return _sourceData; }
            private set { _sourceData = value; }
        }
    }
}
