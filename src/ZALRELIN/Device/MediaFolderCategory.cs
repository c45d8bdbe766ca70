namespace ZALRELIN.Device
{
    /// <summary>
    /// What a media folder (album, playlist, notes folder) is on the device. The photo library names
    /// its two main folders in several ways: the camera roll is Camera, CameraRoll, Camerals and
    /// Card; the photo library of the photos synced from the computer is PhotoLibrary, Normal, User
    /// and Regular.
    /// </summary>
    public enum MediaFolderCategory
    {
        None = 0,
        Camera,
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
        CameraRoll = Camera,
        Camerals = Camera,
        Card = Camera,
        Normal = PhotoLibrary,
        User = PhotoLibrary,
        Regular = PhotoLibrary,
    }
}
