using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// One visited page of Safari's history (History.db or History.plist). visittime is local time.
    /// </summary>
    public class BaseBrowserHistoryRecord : DataRecord
    {
        public int id;
        public string title;
        public string url;
        public DateTime visittime;
        public int visitcount;
    }
}
