using System.Drawing;
using System.Globalization;
using System.IO;

using Helper.Extensions;
using ZALRELIN;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Protocols;

using AppleMobileDevice;

namespace A {
    internal class IOV : RVL.OVL {
        private const string ArtworkFileName = "MediaLibrary-artwork.data";
        private const string ArtworkDataDevicePath = "/iTunes_Control/iTunes/MediaLibrary-artwork.data";
        private const string ArtworkDevicePath = "/iTunes_Control/iTunes/Artwork";
        private const string OriginalsDevicePath = "/iTunes_Control/iTunes/Artwork/Originals";
        public const string gh = "/iTunes_Control/iTunes/";
        private LSV owner;
        private NVV artwork;
        private Size size;
        private GDN target;

        public IOV(LSV I, NVV Z, GDN DL, Size LL, ZALRELIN.Device.SyncCompletedHandler WL, object QL) : base(I.JU.ZW.I, WL, QL) {
            owner = I;
            artwork = Z;
            size = LL;
            target = DL;
        }

        protected override bool I(object I) {
            // The stream is disposed in finally, even when CopyArtwork throws.
            Stream stream = target.ZL(System.IO.FileOptions.SequentialScan);
            try {
                return CopyArtwork(stream, size);
            } finally {
                if (stream != null) {
                    stream.Dispose();
                }
            }
        }

        private bool CopyArtwork(Stream output, Size thumbnailSize) {
            bool result;
            RVL fileService = YV;
            if (fileService.OL(DAV.I(17752)) && fileService.BL(DAV.I(17752)).I > 0L) {
                result = CopyFromArtworkData(fileService, output, thumbnailSize);
            } else {
                result = CopyArtworkFile(fileService, output, thumbnailSize);
            }
            return result;
        }

        private bool CopyArtworkFile(RVL fileService, Stream output, Size thumbnailSize) {
            string path = string.Empty;
            // When the Major value is 8 or more, the id in artwork.AU is placed in one path
            // format, and a second format is tried when OL rejects the first. For lower values, a
            // folder and file name come from artwork.JU through COV.I. If the chosen id is null or
            // empty, path stays empty.
            if (owner.JU.ZW.I.I.Major >= 8) {
                YV = 1;
                string artworkId = artwork.AU;
                if (!string.IsNullOrEmpty(artworkId)) {
                    path = string.Format(NumberFormatInfo.InvariantInfo, DAV.I(4939), DAV.I(17849), artworkId);
                    if (!owner.JU.ZW.I.OL(path)) {
                        path = string.Format(NumberFormatInfo.InvariantInfo, DAV.I(4939), DAV.I(17910), artworkId);
                    }
                }
            } else {
                YV = 3;
                CV();
                if (!string.IsNullOrEmpty(artwork.JU)) {
                    string folder;
                    string fileName;
                    COV.I(artwork.JU, out folder, out fileName);
                    CV();
                    path = string.Format(NumberFormatInfo.InvariantInfo, DAV.I(17991), DAV.I(17849), folder, fileName, artwork.JU);
                }
            }
            // Returns false when OL rejects the path. Otherwise the result is NB applied to the
            // QDN.I copy from the opened device stream into output.
            if (fileService.OL(path)) {
                using (Stream stream = fileService.QL(path)) {
                    YMN copy = QDN.I(stream, output, 524288);
                    return NB(copy);
                }
            }
            return false;
        }

        private bool CopyFromArtworkData(RVL fileService, Stream output, Size thumbnailSize) {
            YV = 1;
            Stream stream = fileService.QL(DAV.I(17752));
            try {
                YV(20);
                // The range starts artwork.HU bytes from the start of the file, and its length
                // comes from artwork.ZU. The checked cast throws OverflowException when ZU does
                // not fit in an int.
                long position = stream.Seek(artwork.HU, SeekOrigin.Begin);
                byte[] array = JAV.I(checked((int)artwork.ZU));
                YV(50);
                // Reads repeat until the buffer is full or the stream ends, and only the bytes
                // that arrived are written.
                int count = BAV.I(array);
                int total = 0;
                while (total < count) {
                    int read = stream.Read(array, total, count - total);
                    if (read <= 0) {
                        break;
                    }
                    total += read;
                }
                // The method returns true whenever nothing throws, so a short read still counts as
                // success.
                output.Write(array, 0, total);
                YV(100);
                return true;
            } finally {
                if (stream != null) {
                    stream.Dispose();
                }
            }
        }
    }
}
