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
        /// An album made on the host (the photo library folder of the synced photos); the photo
        /// sync sends it as the library album.
        /// </summary>
        Common, // = 2

        /// <summary>
        /// A real album of the photo database, listed as a folder.
        /// </summary>
        Album = Real,

        /// <summary>
        /// A real album is visible to the user; the photo sync sends it as a user album.
        /// </summary>
        Visible = Real,

        /// <summary>
        /// The album the device keeps by itself; the photo sync sends it as the library album.
        /// </summary>
        Smart = Common
    }
}
