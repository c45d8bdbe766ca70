namespace ZALRELIN.Device.IOS.Photos
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Defines Photo database interface.
    /// </summary>
    internal interface IPhotoDB : IDisposable
    {
        /// <summary>
        /// If the applicable photo database exists.
        /// Note that ipod has no photo database.
        /// </summary>
        bool Exists { get; }

        /// <summary>
        /// An ipod has no photo database, so callers should check Exists before these queries.
        /// </summary>
        int GetPhotoCount();

        IList<ZALRELIN.Device.Base.Photos.IOSPhotoFolderRecord> GetAlbums();
        IList<FavoriteFolder.FolderRecord> GetFavoriteAlbums();
        IList<ZALRELIN.Device.Base.Photos.IOSPhotoRecord> GetPhotos(PhotoFolder folder);
        /// <summary>
        /// This overload returns FavoriteItem records, not Photo records, for favorite folders.
        /// </summary>
        IList<FavoriteItem.ItemRecord> GetPhotos(FavoriteFolder folder);
        ZALRELIN.Device.Base.Photos.IOSPhotoRecord GetPhoto(string uid);
    }
}
