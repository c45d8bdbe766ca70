/*
 * Holds one photo album's descriptive values (id, title, category, kind and photo count), all set
 * once through the constructor. Title is the only value that can change afterwards, through its
 * setter; the others are read-only.
 */
namespace ZALRELIN.Device.IOS
{
    public class AlbumInfo : IAlbumInfo
    {
        private int m_id;
        private AlbumCategory m_type;
        private AlbumKind m_kind;
        private string m_title;
        private int m_photoCount;

        /// <summary>
        /// The parameter order (id, category, kind, title, count) differs from the field order, so
        /// callers must pass positional arguments in the order of this signature.
        /// </summary>
        public AlbumInfo(int id, AlbumCategory albumtype, AlbumKind kind, string title, int photoCount)
        {
            m_id = id;
            m_title = title;
            m_type = albumtype;
            m_photoCount = photoCount;
            m_kind = kind;
        }

        /// <summary>
        ///  照片库ID
        /// </summary>
        public int Id { get { return m_id; } }

        /// <summary>
        /// 照片库名字（标题）
        /// </summary>
        public string Title
        {
            get { return m_title; }
            set { m_title = value; }
        }

        /// <summary>
        /// 当前照片库里面的照片数量
        /// </summary>
        public int PhotoCount { get { return m_photoCount; } }
        /// <summary>
        /// 照片库分类
        /// </summary>
        public AlbumCategory Category
        {
            get { return m_type; }
        }
        /// <summary>
        /// 照片库种类
        /// </summary>
        public AlbumKind Kind
        {
            get { return m_kind; }
        }
    }
}
