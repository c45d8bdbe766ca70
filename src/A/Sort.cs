/*
 * Holds an item id, media type, count and size, with a static comparer for ordering such records.
 */
using System;

namespace A 
{
    class Sort 
    {
        public int count;
        public object itemId;
        public YVD mediaType;
        public int size;

        public Sort(Object id, YVD md, int count, int size) 
        {
            this.itemId = id;
            this.mediaType = md;
            this.count = count;
            this.size = size;
        }

        /// <summary>
        /// When media types differ, a Photo record sorts after the other; otherwise, and for two
        /// non-Photo types, records order by count, then size, ascending. Example: Photo against
        /// Video gives 1.
        /// </summary>
        public static int Compare(Sort one, Sort another) 
        {
            if (one.mediaType != another.mediaType)
            {
                if (one.mediaType == YVD.Photo)
                    return 1;
                if (another.mediaType == YVD.Photo)
                    return -1;
            }
            int compCount = one.count.CompareTo(another.count); 
            if (compCount == 0)
                compCount = one.size.CompareTo(another.size);

            return compCount;
        }
        public object Id { get { return itemId; } }
    }
}
