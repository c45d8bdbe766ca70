/*
 * Produces one photo's thumbnail as a file transfer task on the device's AFC file service. The
 * output is written to a stream the caller's storage provides, at the requested resolution.
 */
namespace ZALRELIN.Device.IOS.Photos {
    partial class PhotoThumbnailTask : Protocols.AFCFileService.TransferTask {
        PhotoManager photoMgr;
        Photo photo;
        System.Drawing.Size resolution;
        ZALRELIN.Device.IFileConsumer storage;

        public PhotoThumbnailTask(PhotoManager photoMgr, Photo photo, ZALRELIN.Device.IFileConsumer storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
            : base(photoMgr.Device.BaseDevice.FileService, completed, userState) {
            this.photoMgr = photoMgr;
            this.photo = photo;
            this.resolution = resolution;
            this.storage = storage;
        }

        protected override bool OnWork(object workUserState) {
            // The storage stream is opened with a sequential-scan hint and is disposed when the
            // worker returns or throws.
            using (System.IO.Stream stream = storage.Create(System.IO.FileOptions.SequentialScan)) {
                return LoadPhotoThumbWorker(photo, resolution, stream);
            }
        }

        /// <summary>
        /// Converts the given clip rectangle of the source bitmap from RGB555 to 32-bit pixels
        /// through ImageUtils.
        /// </summary>
        private static System.Drawing.Bitmap CropBitmap(System.Drawing.Bitmap sourceBmp, System.Drawing.Rectangle clip) {
            return System.Drawing.ImageUtils.ConvertRGB555To32(sourceBmp, clip);
        }
    }
}
