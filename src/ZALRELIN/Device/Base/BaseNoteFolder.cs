using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A notes folder held in a BaseIOSNoteFolderRecord; items is the folder's note list, set by the
    /// subclass.
    /// </summary>
    public abstract class BaseNoteFolder<T> : DataItem<T>
        where T : BaseIOSNoteFolderRecord, new()
    {
        protected INoteItemList items;

        protected BaseNoteFolder()
            : base(new T())
        {
        }

        protected BaseNoteFolder(T record)
            : base(record)
        {
        }

        public int Id
        {
            get { return Record.id; }
            set { Record.id = value; }
        }

        public int ParentId
        {
            get { return Record.parentId; }
            set { Record.parentId = value; }
        }

        public string Title
        {
            get { return Record.title; }
            set { Record.title = value; }
        }

        public MediaFolderCategory Category
        {
            get { return Record.category; }
            set { Record.category = value; }
        }

        public MediaFolderKind Kind
        {
            get { return Record.kind; }
            set { Record.kind = value; }
        }
    }
}
