/*
 * Collection of rubbish entries with a list-level ignore type and two pairs of figures. The totals
 * are stored as given. The normal figures are rewritten by AppRubbishItem when it changes ignore
 * types. Neither pair is computed from the entries here.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace ZALRELIN.Device.IOS
{
    public class RubbishFileList : List<IRubbishFileInfo>, IRubbishFileList
    {
        private AppIgnoreType _IgnoreType;
        private int _normalCount;
        private long _normalSize;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long _totalFileSize;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _totalCounts;

        public RubbishFileList() { }

        /// <summary>
        /// Stored rather than summed from the entries, so it stays as set even when entries are
        /// added or removed.
        /// </summary>
        public long TotalFileSize
        {
            get { return _totalFileSize; }
            set { _totalFileSize = value; }
        }

        public int TotalCounts
        {
            get { return _totalCounts; }
            set { _totalCounts = value; }
        }

        public int NormalCount
        {
            get { return _normalCount; }
            set { _normalCount = value; }
        }

        public long NormalSize
        {
            get { return _normalSize; }
            set { _normalSize = value; }
        }

        /// <summary>
        /// Linear scan that returns the first entry whose path matches exactly, or null.
        /// </summary>
        public IRubbishFileInfo Find(string filePath)
        {
            foreach (IRubbishFileInfo info in this)
            {
                if (info.FilePath == filePath)
                    return info;
            }

            return null;
        }

        public AppIgnoreType IgnoreType
        {
            get { return _IgnoreType; }
            set { _IgnoreType = value; }
        }
    }
}
