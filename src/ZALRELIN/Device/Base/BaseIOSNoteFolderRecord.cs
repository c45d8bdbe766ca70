namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// One folder of the Notes database.
    /// </summary>
    public class BaseIOSNoteFolderRecord : DataRecord
    {
        public int id;
        public int parentId;
        public string title;
        public MediaFolderCategory category;
        public MediaFolderKind kind;
        public string syncId;
    }
}
