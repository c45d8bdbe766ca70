namespace ZALRELIN.Device.IOS.Photos
{
    /// <summary>
    /// EXIF property tag ids, as GDI+ PropertyItem.Id gives them (GPS tags in GDI+'s own range).
    /// </summary>
    internal enum ExifPropertyTagID
    {
        GPSLatitudeRef = 0x0001,
        GPSLatitude = 0x0002,
        GPSLongitudeRef = 0x0003,
        GPSLongitude = 0x0004,
        Orientation = 0x0112,
        DateTime = 0x0132,
        ExifDTOrig = 0x9003
    }
}
