using System;
using System.IO;
using ZALRELIN.Device.Base;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Values read from the files of an iOS backup.
    /// </summary>
    internal static class IIOSBackupStorageHelper
    {
        /// <summary>
        /// The thumbnail format of the photo library: PLThumbnailManagerThumbnailFormatKey of
        /// CameraRollDomain's Media/PhotoData/Thumbnails/thumbnailConfiguration; 0 when the backup
        /// does not hold it.
        /// </summary>
        public static int GetThumbnailFormatKey(IIOSBackupStorage storage)
        {
            string path = storage.GetBackupFilePath(storage.GetBackupFileId("CameraRollDomain", "Media/PhotoData/Thumbnails/thumbnailConfiguration"));
            if (!File.Exists(path))
            {
                return 0;
            }
            try
            {
                NSDictionary dict = NSDictionary.FromFile(path);
                object value;
                if (dict != null && dict.TryGetValue("PLThumbnailManagerThumbnailFormatKey", out value) && value != null)
                {
                    return Convert.ToInt32(value);
                }
            }
            catch (Exception ex)
            {
                ZALRELIN.Common.Loger.WriteLine("Read thumbnail configuration failed: ", ex);
            }
            return 0;
        }
    }
}
