using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// One note of the Notes database.
    /// </summary>
    public class BaseNoteRecord : DataRecord
    {
        public int id;
        public int folderId;
        public string title;
        public string content;
        public string author;
        public string summary;
        public string snippet;
        public string mimeType;
        public DateTime addedTime;
        public DateTime modifiedTime;
        public string syncId;
    }
}
