namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A wallpaper (home or lock screen); its data live in the record. A new wallpaper starts from
    /// the name of its picture, and gets its local file (Path) and content from its list.
    /// </summary>
    public abstract class BaseWallpaper : DataItem<BaseWallpaperRecord>, IWallpaper
    {
        protected BaseWallpaper(string fileName, WallpaperType type)
            : base(new BaseWallpaperRecord())
        {
            Record.fileName = fileName;
            Record.type = type;
        }

        protected BaseWallpaper(BaseWallpaperRecord record)
            : base(record)
        {
        }

        public WallpaperType Type
        {
            get { return Record.type; }
        }

        public string FileName
        {
            get { return Record.fileName; }
            set { Record.fileName = value; }
        }

        /// <summary>
        /// Full path of the local image file of the wallpaper.
        /// </summary>
        public string Path
        {
            get { return Record.path; }
            set { Record.path = value; }
        }

        public long Size
        {
            get { return Record.size; }
            set { Record.size = value; }
        }
    }
}
