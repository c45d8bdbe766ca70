/*
 * Copies one file from the device's file service to a local destination, converting it to the
 * given image format along the way. If conversion fails, the source is rewound and copied byte for
 * byte, so a file is still delivered. On success, the source's valid creation, write and access
 * times are carried over. On failure, including an exception, a partially written destination is
 * deleted.
 */
using System.IO;
using System.Drawing.Imaging;
using ZALRELIN.Device.IOS.Protocols;

using ZALRELIN.Device;
using ZALRELIN.Conversion;

namespace ZALRELIN.Device.IOS.Photos
{
    internal class RawConvertTask : AFCFileService.TransferTask
    {
        string sourcePath;
        protected IFileConsumer destStorage;
        ImageFormat imageFormat;

        public RawConvertTask(AFCFileService owner, string sourcePath, IFileConsumer destStorage, ImageFormat imageFormat, SyncCompletedHandler completed, object userState)
            : base(owner, completed, userState)
        {
            this.sourcePath = sourcePath;
            this.destStorage = destStorage;
            this.imageFormat = imageFormat;
        }

        /// <summary>
        /// Returns false without touching the destination when the file service cannot be started.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            bool result = false;

            if (!this.FileService.Started)
                this.FileService.Start();

            if (this.FileService.Started)
            {
                try
                {
                    using (IOSFileStream source = base.FileService.OpenRead(this.sourcePath))
                    {
                        using (Stream dest = destStorage.Create(FileOptions.SequentialScan))
                        {
                            result = ZALRELIN.Conversion.Raw.ConvertTo(source, dest, imageFormat);

                            if (!result)
                            {
                                // Conversion may have read part of the source, so the copy
                                // restarts from the beginning.
                                source.Position = 0;

                                // Fallback copy in 524288-byte (512 KiB) chunks, run as a child
                                // task.
                                AsyncTask copyCasync = StreamHelper.CopyToAsync(source, dest, 524288);

                                result = base.ExecuteTask(copyCasync);
                            }
                        }
                    }

                    // Times are copied only when the destination exposes IFileInfo, and each one
                    // only if it is a valid file time.
                    if (result)
                    {
                        IFileInfo destFileInfo = this.destStorage as IFileInfo;

                        if (destFileInfo != null)
                        {
                            AFCFileInfo srcFileInfo = base.FileService.GetFileInfo(this.sourcePath);

                            if (srcFileInfo != null && srcFileInfo.Exists)
                            {
                                if (DateTimeUtils.CheckIsValidFileTime(srcFileInfo.CreationTime))
                                    destFileInfo.CreationTime = srcFileInfo.CreationTime;

                                if (DateTimeUtils.CheckIsValidFileTime(srcFileInfo.LastWriteTime))
                                    destFileInfo.LastWriteTime = srcFileInfo.LastWriteTime;

                                if (DateTimeUtils.CheckIsValidFileTime(srcFileInfo.LastAccessTime))
                                    destFileInfo.LastAccessTime = srcFileInfo.LastAccessTime;
                            }
                        }
                    }
                }
                finally
                {
                    // Runs on exceptions too, so a failed conversion or copy leaves no partial
                    // file; any exception still propagates to the caller.
                    if (!result)
                    {
                        IMutableFileInfo destFileInfo = this.destStorage as IMutableFileInfo;

                        if (destFileInfo != null && destFileInfo.Exists)
                            destFileInfo.Delete();
                    }
                }
            }

            return result;
        }
    }
}
