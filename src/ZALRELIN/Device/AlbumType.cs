namespace ZALRELIN.Device
{
    /// <summary>
    /// GSPhotoAlbum Type
    /// </summary>
    /// <remarks>See: PhotoFolder.FolderRecord.Type. Moved here from IOS/Photos/ObjectEnums.cs:
    /// the photo code names it as ZALRELIN.Device.AlbumType.</remarks>
    public enum AlbumType
    {
        /// <summary>
        /// Values follow FolderRecord.Type as stored, so members must keep their order.
        /// </summary>
        Real, // = 0
        Virtual, // = 1

        /// <summary>
        /// A real album of the photo database, listed as a folder.
        /// </summary>
        Album = Real,

        /// <summary>
        /// A folder made on the host (the photo library of the synced photos when the database
        /// has none): a real folder like those the database gives.
        /// </summary>
        Common = Real,

        /// <summary>
        /// A folder the device keeps by itself (the photo library of the synced photos); the photo
        /// sync sends it as the library album.
        /// </summary>
        Smart = Real,

        /// <summary>
        /// An album the user sees among the albums (a user album; PhotoDB5 lists it as a
        /// favourite folder); the photo sync sends it as a user album.
        /// </summary>
        Visible = Virtual
    }
}
