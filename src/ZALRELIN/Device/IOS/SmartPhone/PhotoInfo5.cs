/*
 * Extends PhotoInfo with a raw uid byte array, exposed both as bytes and as text via
 * Photo5Dao.ConvertUid.
 */
using System ;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public class PhotoInfo5 : PhotoInfo
    {
        private byte[] m_uid ;
        public int thumbnailindex;
        public DateTime modifydate;

        /// <summary>
        /// Shorter form that defaults the category to AlbumCategory.Library and the size to 0.
        /// </summary>
        public PhotoInfo5(int id, String title, String path, byte[] uid, DateTime createTime, PhotoType type)
        : this(id , title , path , uid , AlbumCategory.Library, createTime, type, 0)
        {
        }

        public PhotoInfo5(int id, String title, String path, byte[] uid, AlbumCategory category, DateTime createTime, PhotoType type, long size)
        : base(id, title, path, category, createTime, type, size)
        {
            this.m_uid = uid;
        }

        public byte[] UidData
        {
            get
            {
                // The stored array itself is returned, not a copy.
                return m_uid;
            }
        }

        public String Uid
        {
            get
            {
                // Converted on each read, as in AlbumInfo5.Uid.
                return Photo5Dao.ConvertUid(m_uid);
            }
        }
    }
}
