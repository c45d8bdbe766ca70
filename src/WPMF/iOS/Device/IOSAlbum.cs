/*
 * Models an album on an iOS device. Both constructors hand the device, cast to IOSBaseDevice, to
 * the IOSDataChangable base. One passes an existing MediaRecord; the other passes a new name and
 * category.
 */
namespace WPMF.iOS.Device
{
    using ZALRELIN.Device;

    internal class IOSAlbum : IOSDataChangable, IAlbum, ITrackStorageContainer, ITrackContainer, IThumbnailSource, IAlbumArtContainer, IModifiedItems, IPersistentItems, IUnsupportedColumns, IIdentifiable
    {
        public IOSAlbum(IIOSDevice iosDevice, MediaRecord record) : base((IOSBaseDevice)iosDevice, record)
        {
        }

        public IOSAlbum(IIOSDevice iosDevice, string name, MediaCategoryType category) : base((IOSBaseDevice)iosDevice, name, category)
        {
        }

        /// <summary>
        /// Hides the base property and casts the stored device back to IIOSDevice.
        /// </summary>
        public new IIOSDevice IOSDevice
        {
            get
            {
                return (IIOSDevice)base.IOSDevice;
            }
        }
    }
}
