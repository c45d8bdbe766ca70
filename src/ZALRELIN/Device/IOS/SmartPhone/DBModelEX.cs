using System;
using ZALRELIN.Common.Data;
using ZALRELIN.Common;
using Mono.Data.Sqlite;
#if WIN32
using System.Data.SQLite;
#endif
using ZALRELIN.Utility.Security;
using System.Runtime.InteropServices;
using Media.Backup;
namespace ZALRELIN.Device.IOS.SmartPhone
{
    /// <summary>
    /// Camera类
    /// </summary>
    public class CamPhotoInfo : IPhotoInfo
    {
        private byte[] guid = new byte[18];

        #region IPhotoInfo 成员

        public int Id { get; set; }

        public int Height { get; set; }

        public int Width { get; set; }

        public long Size { get; set; }

        public int ThumbnailIndex { get; set; }

        public string Path { get; set; }

        public string Location { get; set; }

        public string Name { get; set; }

        public string Title { get; set; }

        public PhotoType Type { get; set; }

        public float Duration { get; set; }

        public byte[] Guid { get { return guid; } set { guid = value; } }

        public System.DateTime CreateTime { get; set; }

        #endregion
    }

    public class CamAlbumInfo : AlbumInfo
    {
        public CamAlbumInfo(int id, AlbumCategory albumtype, AlbumKind kind, string title, int photoCount)
            : base(id, albumtype, kind, title, photoCount)
        {
        }

        public int KeyId { get; set; }
    }
}
