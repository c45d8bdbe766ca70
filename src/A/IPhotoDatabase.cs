/*
 * A disposable photo store. It lists albums, photos and thumbnails, and inserts albums, photos and
 * thumbnails, each insert returning an int. Pending changes end with Commit or Rollback.
 */
using System;
using System.Collections.Generic;
namespace A {
    internal interface IPhotoDatabase : IDisposable {
        bool IsOpen {
            get;
        }
        int GetCount();
        IList<FAF> GetAlbums();
        IList<EAF> GetPhotos();
        IList<EAF> GetPhotos(QMF album);
        IList<DAF> GetThumbnails(NMF photo, string path, bool refresh);
        int InsertAlbum(QMF album);
        int InsertPhoto(NMF photo);
        int InsertThumbnail(OMF thumbnail);
        int GetNextId();
        IList<string> GetFilePaths();
        long GetTotalSize();
        void Commit();
        void Rollback();
    }
}
