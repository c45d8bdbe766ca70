using System;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// One page of results delivered while a read or search is still running: which page of how
    /// many, where it starts in the whole result and how many items it holds.
    /// </summary>
    public class SyncPageReadEventArgs : EventArgs
    {
        private readonly int pageIndex;
        private readonly int pageCount;
        private readonly int startIndex;
        private readonly int count;
        private readonly IList<string> items;

        public SyncPageReadEventArgs(int pageIndex, int pageCount, int startIndex, int count, IList<string> items)
        {
            this.pageIndex = pageIndex;
            this.pageCount = pageCount;
            this.startIndex = startIndex;
            this.count = count;
            this.items = items ?? new List<string>();
        }

        /// <summary>The page's position, from 0.</summary>
        public int PageIndex
        {
            get { return pageIndex; }
        }

        /// <summary>The number of pages the result is split into (as far as known).</summary>
        public int PageCount
        {
            get { return pageCount; }
        }

        /// <summary>The position of the page's first item in the whole result.</summary>
        public int StartIndex
        {
            get { return startIndex; }
        }

        /// <summary>The number of items in this page.</summary>
        public int Count
        {
            get { return count; }
        }

        public IList<string> Items
        {
            get { return items; }
        }
    }
}
