/*
 * Exposes one device file-system entry through JMH by wrapping a WEB.VEB record. The size comes
 * from that record, and the kind is always KMH.File. The creation time, modification time and
 * directory flag are returned from private fields.
 */
using System;
using IOSHelper;
using ZALRELIN.Device;

namespace A
{
    class ANF : JMH
    {
        internal ANF()
        {
            this.entry = new WEB.VEB(string.Empty);
        }
        public long AB
        {
            get { return entry.I; }
        }
        public KMH BB
        {
            get { return KMH.File; }
        }
        public DateTime CB
        {
            get { return creationTime; }
        }
        public DateTime DB
        {
            get { return modificationTime; }
        }
        public bool GB
        {
            get { return isDirectory; }
        }
        private WEB.VEB entry;
        private bool isDirectory;
        private DateTime creationTime;
        private DateTime modificationTime;
    }
}
