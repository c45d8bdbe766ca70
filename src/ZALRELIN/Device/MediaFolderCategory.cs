namespace ZALRELIN.Device
{
    /// <summary>
    /// What a media folder (album, playlist, notes folder) is on the device.
    /// </summary>
    public enum MediaFolderCategory
    {
        None = 0,
        Normal,
        Regular,
        User,
        Camera,
        CameraRoll,
        Camerals,
        Card,
        PhotoLibrary,
        PhotoAlbum,
        PhotoStream,
        ShareStream,
        iCloudCamera,
        iCloudSharedAlbum,
        ImportantLibrary,
        RecentlyDeleted,
        CloudFiles,
        Podcasts,
        LocalMedia,
        LocalNotesFolder,
    }
}
