/*
 * Extends AlbumInfo with a key photo number and a raw uid byte array, both fixed at construction;
 * Uid renders the bytes as text through Photo5Dao.ConvertUid.
 */
using System ;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public class AlbumInfo5 : AlbumInfo
    {
        private byte[] m_uid ;
        private int m_keyPhoto ;
        public int kind ;
        public AlbumInfo5(int id , AlbumCategory albumType , AlbumKind kind , String title , int photoCount , int keyPhoto , byte[] uid) :
            base(id , albumType , kind , title , photoCount)
        {
            this.m_uid = uid ;
            this.m_keyPhoto = keyPhoto ;
        }

        public byte[] UidData
        {
            get
            {
                // Returns the same array the constructor received, so changes made by a caller are
                // seen by this object.
                return m_uid;
            }
        }

        public String Uid
        {
            get
            {
                // Converted again on every read; nothing is cached.
                return Photo5Dao.ConvertUid(m_uid);
            }
        }

        public int KeyPhoto
        {
            get
            {
                return m_keyPhoto;
            }
        }
    }
}
