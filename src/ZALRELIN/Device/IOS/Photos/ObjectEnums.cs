namespace ZALRELIN.Device.IOS.Photos
{
    /// <summary>
    /// GSPhotoAlbum subclass type for both real and virtual albums
    /// </summary>
    /// <remarks>See: PhotoFolder.FolderRecord.SubClass</remarks>
    internal enum AlbumSubClass
    {
        /// <summary>
        /// Unknown takes 0 so the stored subclass values 1 to 5 line up with the members below;
        /// keep the order.
        /// </summary>
        Unknown,
        Default, // = 1, User define album
        Normal, // = 2, Color Distillery, Black and White
        Face, // = 3, People
        Event, // = 4, Photo shot at one event [The events that are automatically created by the iPhone in the Photo button]
        Library, // = 5, Photo Library for all photos of this device

        /// <summary>
        /// The names the photo sync writes into PhotoLibrary.plist: no subclass, a user album,
        /// and the library album of the synced photos.
        /// </summary>
        None = Unknown,
        User = Default,
        Camera = Library
    }

    /// <summary>
    /// GSAlbumPhotoAssetEntry.GPS_POI_Category
    /// </summary>
    internal enum ImagePropType
    {
        Orientation = 0x112,
        DateTime = 0x132,

        ExifDTOrig = 0x9003, // this should be the same as taken time if any.

        /// <summary>
        /// The GPS tags reuse small numbers that also fit the main Exif range, so these must only
        /// be read against GPS data.
        /// </summary>
        latitude = 2,
        longitude = 4,
        LatitudeRef = 1, // 'N' or 'S'
        LongitudeRef = 3, // 'E' or 'W'
    }

    /// <summary>
    /// From Exif.txt, related to 0x112: Orientation
    /// </summary>
    internal enum EXIFOrientation
    {
        /// <summary>
        /// Unknown is 0, so each member's value is the Exif orientation number itself, Top being 1
        /// and Right being 8.
        /// </summary>
        Unknown,
        Top,
        TopFlip,
        Bottom,
        BottomFlip,
        LeftFlip,
        Left,
        RightFlip,
        Right, // Correct orientation of photos taken with iPhone.

        /// <summary>
        /// The orientations by the clockwise turn that shows the photo upright.
        /// </summary>
        NoRotate = Top,
        Rotate90 = Left,
        Rotate180 = Bottom,
        Rotate270 = Right
    };
}
