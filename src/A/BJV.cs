using System;

namespace A
{
    /// <summary>
    /// File info built from a device file entry.
    /// </summary>
    internal class BJV:ZMP
    {
        private RVL.IVL entry;
        private bool accessible;
        private DateTime creationTime;
        private DateTime modifiedTime;
        
        internal BJV()
        {
            // Starts with an empty entry; the times stay at DateTime.MinValue and accessible stays
            // false unless set.
            entry = new RVL.IVL(string.Empty);
        }

        #region FileSystemInfo Members
        
        /// <summary>
        /// Gets the size of this file info.
        /// </summary>
        /// <returns>this file info's size
        ///
        /// </returns>
        public long DL
        {
            get
            {
                return entry.I;
            }
        }

        public GMP LL
        {
            get
            {
                // The file type is always reported as unknown.
                return GMP.Unknown;
            }
        }

        /// <summary>
        /// Gets the creation time of this device file.
        /// </summary>
        /// <returns>this device file's creation time
        /// </returns>
        public DateTime WL
        {
            get
            {
                return creationTime;
            }
        }

        /// <summary>
        /// Gets the last modified time of this device file.
        /// </summary>
        /// <returns>this device file's modified time
        /// </returns>
        public DateTime QL
        {
            get
            {
                return modifiedTime;
            }
        }
        
        public bool OL
        {
            get
            {
                return accessible;
            }
        }
        #endregion
    }
}
