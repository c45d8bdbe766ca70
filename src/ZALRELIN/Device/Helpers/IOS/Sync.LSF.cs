using System;
using System.IO;
namespace ZALRELIN.Device.Helpers.IOS
{
    class LSF : RXF
    {
        /// <summary>
        /// Stays null for the path constructor until MediaStream opens the file.
        /// </summary>
        protected Stream mediaStream;
        /// <summary>
        /// Tells whether this item owns mediaStream and must dispose it; it is forced to true
        /// whenever the stream is opened from filePath.
        /// </summary>
        protected bool closeStream;
        private string filePath;
        private string title;
        private TQK metadata;
        protected XYE device;

        public LSF(string filePath, string mediaTitle,
            ZALRELIN.Device.SyncCompletedHandler handler,
            object userState)
            : base((object)IVF.api(), (FWH)null, (USK)null, handler, userState,
                (ZALRELIN.Device.SyncItemCompletedHandler)null, JHK.Add)
        {
            // The file is not opened here, so building an item does not touch the disk.
            this.filePath = filePath;
            closeStream = true;
            title = mediaTitle;
            base.VF = VZF.I(26600);
        }

        public LSF(Stream mediaFile, bool closeStream, 
            string mediaTitle, ZALRELIN.Device.SyncCompletedHandler handler, 
            object userState)
            : base((object)IVF.api(), (FWH)null, (USK)null, handler, userState,
                (ZALRELIN.Device.SyncItemCompletedHandler)null, JHK.Add)
        {
            mediaStream = mediaFile;
            this.closeStream = closeStream;
            title = mediaTitle;
            base.VF = VZF.I(26600);
        }

        /// <summary>
        /// A stream owned by the caller (closeStream false) is left open. An owned stream is
        /// disposed and the field is replaced so it is not disposed twice.
        /// </summary>
        protected void CloseStream()
        {
            Stream stream = mediaStream;
            if (stream != null)
            {
                if (closeStream)
                {
                    stream.Dispose();
                    mediaStream = ZGG.I;
                }
            }
        }

        /// <summary>
        /// Destination is opened before the source, and the finally block closes the source even if
        /// the copy throws. When RB is set no copy is tried, so success stays false and the
        /// destination is deleted.
        /// </summary>
        protected override bool I(object untypedArg)
        {
            bool success = false;
            if (device != null)
            {
                string destPath = DevicePath;
                OYE fs = device.I;
                if (!base.RB)
                {
                    try
                    {
                        using (Stream destStream = fs.EB(destPath))
                        {
                            success = CopyStream(MediaStream, destStream);
                        }
                    }
                    finally
                    {
                        CloseStream();
                    }
                }
                if (!success)
                {
                    fs.DB(destPath);
                }
            }
            // The non-short-circuit &= still runs the base logic after a failed copy, but the
            // result can only stay false.
            success &= base.I(untypedArg);
            return success;
        }

        protected bool CopyStream(Stream mediaStream, Stream iPodStream)
        {
            // Buffer is at least 1 MiB and at most 2 MiB, aiming at a twentieth of the length
            // rounded down to 4096 bytes: 30 MiB gives 1.5 MiB, 10 MiB clamps up to 1 MiB, 100 MiB
            // clamps down to 2 MiB; unseekable streams use 1 MiB.
            const int IPHONE_BUFSIZE = 1024 * 1024;
            int bufSize = IPHONE_BUFSIZE;
            if (mediaStream.CanSeek)
            {
                bufSize = Math.Max(IPHONE_BUFSIZE, Math.Min(2 * IPHONE_BUFSIZE,
                    (int)(mediaStream.Length / 20 / 4096) * 4096));
            }
            ITK copy = KSK.I(mediaStream, iPodStream, bufSize);
            return base.UE((AGK)copy, 1d);
        }

        /// <summary>
        /// Builds a record holding four nested dictionaries plus the MediaId; its timestamp is the
        /// time of this call.
        /// </summary>
        private TQK CreateMetadata()
        {
            TQK dbitem = new TQK();
            TQK playinfo = new TQK();
            TQK playrec = new TQK();
            TQK playstat = new TQK();
            TQK details = new TQK();
            dbitem.Add(VZF.I(37196), playinfo);
            dbitem.Add(VZF.I(37223), playrec);
            dbitem.Add(VZF.I(37232), playstat);
            dbitem.Add(VZF.I(37253), details);
            dbitem.I(VZF.I(36393), VZF.I(37270));
            dbitem.Add(VZF.I(36412), MediaId);
            playrec.Add(VZF.I(37450), true);
            playrec.Add(VZF.I(37919), 0);
            playrec.Add(VZF.I(36554), DateTime.Now);
            playrec.I(VZF.I(38116), VZF.I(67210));
            details.I(VZF.I(38543), VZF.I(34460));

            return dbitem;
        }
        /// <summary>
        /// Because the record is cached, every later read returns the same object with the
        /// timestamp from the first access.
        /// </summary>
        public TQK WF
        {
            get
            {
                if (metadata == null)
                {
                    metadata = CreateMetadata();
                }
                return metadata;
            }
        }
        /// <summary>
        /// Opens the file read-only with ReadWrite sharing so other writers do not block it.
        /// Returns null when no stream was given and filePath is empty.
        /// </summary>
        public Stream MediaStream
        {
            get
            {
                if (mediaStream == null)
                {
                    if (!String.IsNullOrEmpty(filePath))
                    {
                        mediaStream = new FileStream(filePath, FileMode.Open,
                            FileAccess.Read, FileShare.ReadWrite);
                        closeStream = true;
                    }
                }
                return mediaStream;
            }
        }
        public long MediaId
        {
            get
            {
                return (long)((RXF)this).VF;
            }
        }
        /// <summary>
        /// Joins the folder with the decimal MediaId, so two items with the same id map to the same
        /// device file.
        /// </summary>
        public string DevicePath
        {
            get
            {
                return RPK.AB(VZF.I(67136), MediaId.ToString());
            }
        }
        public string Title
        {
            get { return title; }
        }
    }
}
