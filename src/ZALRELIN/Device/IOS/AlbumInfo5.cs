/*
 * Extends the album record with the raw uid bytes and a key photo value, both fixed at
 * construction.
 */
namespace ZALRELIN.Device.IOS
{
    public class AlbumInfo5 : AlbumInfo
    {
        private byte[] m_uid;
        private int m_keyPhoto;
        public int kind;
        public AlbumInfo5(int id, AlbumCategory albumType, AlbumKind kind, string title, int photoCount, int keyPhoto, byte[] uid)
            : base(id, albumType, kind, title, photoCount)
        {
            m_uid = uid;
            m_keyPhoto = keyPhoto;
        }

        public byte[] UidData { get { return m_uid; } }

        /// <summary>
        /// Converts the stored bytes through PhotoDao.ConvertUid on every read; the string is not
        /// cached.
        /// </summary>
        public string Uid { get { return PhotoDao.ConvertUid(m_uid); } }

        public int KeyPhoto { get { return m_keyPhoto; } }
    }
}
