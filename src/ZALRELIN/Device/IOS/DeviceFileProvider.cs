using System.IO;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The file of a photo on the device as the source of its content. The device file is looked
    /// up each time it is read: while a sync has moved the photo's file aside (its backupPath,
    /// the ".bak" copy), that copy is read. The name is always that of the photo's own file.
    /// </summary>
    internal class DeviceFileProvider : PhotoFileProvider
    {
        public DeviceFileProvider(Photo photo, bool toJpeg)
            : base(photo, null, toJpeg)
        {
        }

        protected override IFileProvider Source
        {
            get
            {
                string path = string.IsNullOrEmpty(Photo.backupPath) ? Photo.Path : Photo.backupPath;
                return Photo.PhotoManager.Device.BaseDevice.FileService.GetFileInfo(path);
            }
        }

        protected override string StoredName
        {
            get { return UnixPath.GetFileName(Photo.Path); }
        }
    }
}
