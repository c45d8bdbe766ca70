using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// The data of one document file of an app.
    /// </summary>
    public class BaseAppDocumentFileRecord : DataRecord
    {
        public long FileSize;
        public string FileName;
        public string Path;
        public string Extension;
        public StoreMedium StoreMedium;
        public string MimeType;
        public MediaType MediaType;
        public string Title;
        public DateTime AddedTime;
        public DateTime ModifiedTime;
    }
}
