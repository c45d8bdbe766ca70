/*
 * Copies one photo from the device over AFC into a local file consumer and converts HEIF to the
 * requested ImageFormat when it can. If conversion fails, the original bytes are copied instead.
 * Valid source timestamps are then applied to the local file. Any failure, including an exception,
 * deletes the partly written output.
 */
using System.IO;
using ZALRELIN.Device.IOS.Protocols;
using System.Drawing.Imaging;
using ZALRELIN.Conversion;

namespace ZALRELIN.Device.IOS.Photos
{
    internal class GetHeifConvertTask : AFCFileService.TransferTask
    {
        private string sourcePath;
        protected IFileConsumer destStorage;
        private System.Drawing.Imaging.ImageFormat imageFormat;

        public GetHeifConvertTask(AFCFileService owner, string sourcePath, IFileConsumer destStorage, ImageFormat imageFormat,
            SyncCompletedHandler completed, object userState)
            : base(owner, completed, userState)
        {
            this.sourcePath = sourcePath;
            this.destStorage = destStorage;
            this.imageFormat = imageFormat;
        }

        protected override bool OnWork(object workUserState)
        {
            bool ret = false;
            // Starts the AFC service on demand. If it still is not running, the task returns false
            // without creating the output.
            if (!FileService.Started)
            {
                // open connection
                FileService.Start();
            }

            if (FileService.Started)
            {
                try
                {
                    using (var fileStream = FileService.OpenRead(sourcePath))
                    using (var destStream = destStorage.Create(FileOptions.SequentialScan))
                    {
                        ret = HEIF.ConvertTo(fileStream, destStream, imageFormat);

                        // The conversion attempt may have read part of the source, so the stream
                        // is rewound to 0 before the raw copy. The raw copy runs as a sub-task,
                        // and its result becomes ret.
                        if (!ret)
                        {
                            fileStream.Position = 0;
                            AsyncTask t = StreamHelper.CopyToAsync(fileStream, destStream, 0x80000);
                            ret = ExecuteTask(t);
                        }
                    }

                    if (ret)
                    {
                        // Timestamps are copied only when the destination exposes IFileInfo and
                        // the source still exists. Each one is checked by CheckIsValidFileTime on
                        // its own, so an invalid value leaves the local one unchanged.
                        IFileInfo local = destStorage as IFileInfo;
                        if (local != null)
                        {
                            AFCFileInfo source = FileService.GetFileInfo(sourcePath);
                            if (source != null && source.Exists)
                            {
                                if (DateTimeUtils.CheckIsValidFileTime(source.CreationTime))
                                {
                                    local.CreationTime = source.CreationTime;
                                }

                                if (DateTimeUtils.CheckIsValidFileTime(source.LastWriteTime))
                                {
                                    local.LastWriteTime = source.LastWriteTime;
                                }

                                if (DateTimeUtils.CheckIsValidFileTime(source.LastAccessTime))
                                {
                                    local.LastAccessTime = source.LastAccessTime;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // if the transfer failed, delete the local file
                    if (!ret)
                    {
                        // This also runs when an exception escapes, because ret is still false in
                        // that case.
                        IMutableFileInfo local = destStorage as IMutableFileInfo;

                        if (local != null && local.Exists)
                        {
                            local.Delete();
                        }
                    }
                }
            }

            return ret;
        }
    }
}
