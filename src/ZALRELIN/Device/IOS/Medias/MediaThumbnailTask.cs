/*
 * Writes one media item's artwork image from the device into a stream supplied by the caller's
 * storage. OnWork opens the destination, and ReadArtworkWorker picks the source. If the shared
 * artwork data file exists and is non-empty, the item's bytes are cut out of it at the record's
 * offset and length. Otherwise a separate image file is located under the Artwork directory and
 * copied. That file is found from artwork_path on major version 8 and later, and from a hash of
 * ArtworkId on earlier versions. Progress is reported through the base task's step counters in
 * both paths.
 */
using System.IO;
using System.Drawing;
using System.Globalization;

using ZALRELIN.Device;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.Interop;

namespace ZALRELIN.Device.IOS.Medias
{
    class MediaThumbnailTask : AFCFileService.TransferTask
    {
        public const string iTunesPath = "/iTunes_Control/iTunes/";
        const string ARTWORK_DATA = "MediaLibrary-artwork.data";
        const string ArtworkPath = iTunesPath + ARTWORK_DATA;

        const string ARTWORK6_DIR = iTunesPath + "Artwork";
        const string ARTWORK8_DIR = iTunesPath + "Artwork/Originals";

        MediaManageBase mediaManager;
        PlayableMedia media;
        Size resolution;
        IFileConsumer storage;

        public MediaThumbnailTask(MediaManageBase mediaManager, PlayableMedia media, IFileConsumer storage, Size resolution, 
            SyncCompletedHandler completed, object userState) : base(mediaManager.Device.BaseDevice.FileService, completed, userState)
        {
            this.mediaManager = mediaManager;
            this.media = media;
            this.resolution = resolution;
            this.storage = storage;
        }

        protected override bool OnWork(object workUserState)
        {
            // The destination stream is disposed as soon as the worker returns, whether it
            // succeeded or not.
            using (Stream stream = storage.Create(FileOptions.SequentialScan))
            {
                return ReadArtworkWorker(stream, resolution);
            }
        }

        bool ReadArtworkWorker(Stream destStream, Size resolution)
        {
            bool success = false;
            AFCFileService fileSystem = base.FileService;
            if (fileSystem.FileExists(ArtworkPath) && (fileSystem.GetFileInfo(ArtworkPath)).Length > 0)
            {
                success = ReadDBArtwork(fileSystem, destStream, resolution);
            }
            else
            {
                success = ReadHashArtwork(fileSystem, destStream, resolution);
            }
            return success;
        }

        bool ReadHashArtwork(AFCFileService fileSystem, Stream destStream, Size resolution)
        {
            string picturePath = string.Empty;
            if (mediaManager.Device.BaseDevice.Info.ProductVersion.Major >= 8)
            {
                //For iOS 8 and later
                StepCount = 1;
                // On version 8 and later, the stored relative name is tried under Artwork first
                // and then under Artwork/Originals. The Originals path is not checked here; the
                // existence check below decides. For example, the name "x.jpg" first gives
                // "/iTunes_Control/iTunes/Artwork/x.jpg".
                string localName = media.artwork_path;
                if (!string.IsNullOrEmpty(localName))
                {
                    picturePath = string.Format(NumberFormatInfo.InvariantInfo, "{0}/{1}", ARTWORK6_DIR, localName);
                    if (!mediaManager.Device.BaseDevice.FileService.FileExists(picturePath))
                    {
                        picturePath = string.Format(NumberFormatInfo.InvariantInfo, "{0}/{1}", ARTWORK8_DIR, localName);
                    }
                }
            }
            else
            {
                //For ios before 8
                StepCount = 3;
                IncStep();
                if (!string.IsNullOrEmpty(media.ArtworkId))
                {
                    string topDir;
                    string picturePrefix;
                    // The hash gives a top directory and a file prefix, and the format id picks
                    // the size variant, giving Artwork/{topDir}/{prefix}_{artwork_format_id}.jpg.
                    ArtworkHash.CalcArtworkHash(media.ArtworkId, out topDir, out picturePrefix);
                    IncStep();
                    picturePath = string.Format(NumberFormatInfo.InvariantInfo, "{0}/{1}/{2}_{3}.jpg", ARTWORK6_DIR, topDir, picturePrefix, media.artwork_format_id);
                }
            }

            // The result is the copy task's outcome, or false when the resolved path is not on the
            // device.
            if (fileSystem.FileExists(picturePath))
            {
                //read artwork from fileSystem
                using (Stream srcPic = fileSystem.OpenRead(picturePath))
                {
                    var tasker = StreamHelper.CopyToAsync(srcPic, destStream, 524288);
                    return base.ExecuteTask(tasker);
                }
            }
            return false;
        }

        bool ReadDBArtwork(AFCFileService fileSystem, Stream destStream, Size resolution)
        {
            //read artwork from artworkFile
            StepCount = 1;
            using (Stream artStream = fileSystem.OpenRead(ArtworkPath))
            {
                ReportStepProgress(20);
                // The record's offset and length address a slice of the shared file; offset 1000
                // with length 4096 reads bytes 1000 through 5095 into one buffer of that full
                // length.
                artStream.Seek(media.artwork_offset, SeekOrigin.Begin);
                byte[] bytes = new byte[media.artwork_length];
                ReportStepProgress(50);
                // A single Read call may return fewer bytes than asked, so reading repeats until
                // the whole buffer is filled.
                int total = 0;
                while (total < bytes.Length)
                {
                    int read = artStream.Read(bytes, total, bytes.Length - total);
                    // If the stream ends before the slice is complete, the method returns false.
                    // Nothing has been written to the destination by then, because the write comes
                    // only after the whole slice has been read.
                    if (read <= 0)
                    {
                        return false;
                    }
                    total += read;
                }
                destStream.Write(bytes, 0, bytes.Length);
                ReportStepProgress(100);
                return true;
            }
        }
    }
}
