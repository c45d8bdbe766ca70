/*
 * Holds the metadata of one photo or video item: id, title, path, category, type, size, duration,
 * creation and modification times, and a uid string. All values are set once in the constructor
 * and exposed read-only, with no validation or conversion of the values passed in.
 */
using System;

namespace ZALRELIN.Device.IOS
{
    public class PhotoInfo : IPhotoInfo
    {
        private int m_id;
        private string m_title;
        private string m_path;
        private DateTime m_createTime;
        private PhotoType m_type;
        private long m_size;
        private double m_duration;
        private MediaCategoryType m_category;
        private DateTime m_modifyTime;
        private string m_uid;
        /// <summary>
        /// The argument order differs from the field order: category comes before createTime, and
        /// modifyTime and uid come last. Callers must pass values in the order of this signature.
        /// </summary>
        public PhotoInfo(int id, string title, string path, MediaCategoryType category, DateTime createTime, PhotoType type, long size, double duration, DateTime modifyTime, string uid)
        {
            m_id = id;
            m_title = title;
            m_path = path;
            m_createTime = createTime;
            m_type = type;
            m_size = size;
            m_category = category;
            m_duration = duration;
            m_modifyTime = modifyTime;
            m_uid = uid;
        }

        public int Id { get { return m_id; } }

        public string Title { get { return m_title; } }

        public string Path { get { return m_path; } }

        public MediaCategoryType Category
        {
            get { return m_category; }
        }

        public DateTime CreateTime
        {
            get { return m_createTime; }
        }

        public PhotoType Type
        {
            get { return m_type; }
        }

        public long Size
        {
            get { return m_size; }
        }

        public double Duration
        {
            get { return m_duration; }
        }

        public DateTime ModifyTime
        {
            get { return m_modifyTime; }
        }

        /// <summary>
        /// Returns the uid string exactly as given; PhotoInfo5 passes its converted byte uid here.
        /// </summary>
        public string UID
        {
            get { return m_uid; }
        }
    }
}
