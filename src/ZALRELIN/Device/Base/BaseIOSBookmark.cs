using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A Safari bookmark held in a BaseIOSBookmarkRecord. A bookmark the device ships with (not
    /// editable, not deletable or not syncable) is a Preset.
    /// </summary>
    public abstract class BaseIOSBookmark<T> : DataItem<T>, IBookmark
        where T : BaseIOSBookmarkRecord, new()
    {
        protected BaseIOSBookmark()
            : base(new T())
        {
        }

        protected BaseIOSBookmark(T record)
            : base(record)
        {
        }

        public virtual int Id
        {
            get { return Record.id; }
            set { Record.id = value; }
        }

        public string Title
        {
            get { return Record.title; }
            set { Record.title = value; }
        }

        public string Url
        {
            get { return Record.url; }
            set { Record.url = value; }
        }

        public int ParentId
        {
            get { return Record.parentid; }
            set { Record.parentid = value; }
        }

        public string ParentSyncId
        {
            get { return Record.parentSyncId; }
            set { Record.parentSyncId = value; }
        }

        public string SyncId
        {
            get { return Record.syncId; }
            set { Record.syncId = value; }
        }

        public int Position
        {
            get { return Record.position; }
            set { Record.position = value; }
        }

        public BookmarkType Type
        {
            get { return Record.type; }
            set { Record.type = value; }
        }

        public BookmarkKind Kind
        {
            get
            {
                return (Record.editable == 0 || Record.deletable == 0 || !Record.syncable)
                    ? BookmarkKind.Preset : BookmarkKind.Custom;
            }
        }
    }
}
