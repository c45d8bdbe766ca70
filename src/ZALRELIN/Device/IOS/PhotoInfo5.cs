/*
 * Extends the photo record with the raw uid bytes and also hands their converted string to the
 * base UID.
 */
using System;

namespace ZALRELIN.Device.IOS
{
    public class PhotoInfo5 : PhotoInfo
    {
        private byte[] m_uid;
        public int thumbnailindex;
        public PhotoInfo5(int id, string title, string path, byte[] uid, MediaCategoryType category, DateTime createTime, PhotoType type, long size, double duration, DateTime modifydate)
            : base(id, title, path, category, createTime, type, size, duration, modifydate, PhotoDao.ConvertUid(uid))
        {
            m_uid = uid;
        }

        public byte[] UidData { get { return m_uid; } }

        /// <summary>
        /// Converts the bytes again on each read, while the base UID holds the string converted
        /// once at construction.
        /// </summary>
        public string Uid { get { return PhotoDao.ConvertUid(m_uid); } }
    }
}
