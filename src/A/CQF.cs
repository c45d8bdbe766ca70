/*
 * Writes one track's artwork from the device into the stream that target opens. If the device has
 * the data file at VZF.I(29076) and its GAB is above zero, the bytes are read from that file at
 * the track's QHB offset for RHB bytes. Otherwise a per-track device path is built, from the OHB
 * token on major version 8 and later or from NHB split by PQF.I on earlier versions, and that file
 * is copied through a KSK task. Every branch returns false rather than writing anything when its
 * source cannot be found.
 */
using System.IO;

namespace A
{
    internal class CQF : OYE.JYE
    {
        public const string nj = "/iTunes_Control/iTunes/";

        private const string ArtworkDataFileName = "MediaLibrary-artwork.data";

        private const string ArtworkDataPath = "/iTunes_Control/iTunes/MediaLibrary-artwork.data";

        private const string ArtworkFolder = "/iTunes_Control/iTunes/Artwork";

        private const string OriginalsFolder = "/iTunes_Control/iTunes/Artwork/Originals";

        private SRF owner;

        private APF track;

        private System.Drawing.Size size;

        private YIL target;

        public CQF(SRF owner, APF track, YIL target, System.Drawing.Size size, ZALRELIN.Device.SyncCompletedHandler completed, object state)
            : base(owner.PS.VC.I, completed, state)
        {
            this.owner = owner;
            this.track = track;
            this.size = size;
            this.target = target;
        }

        protected override bool I(object state)
        {
            bool result;
            // FF opens target with SequentialScan. The using block disposes the stream even if the
            // copy throws, and CopyArtwork's result is returned after disposal.
            using (System.IO.Stream stream = this.target.FF(FileOptions.SequentialScan))
            {
                result = this.CopyArtwork(stream, this.size);
            }
            return result;
        }

        private bool CopyArtwork(Stream output, System.Drawing.Size size)
        {
            bool flag = false;
            OYE fileSystem = base.VF;
            // The data file is used only if it exists and its GAB is above zero. An empty data
            // file falls back to the per-track folder layout.
            if (fileSystem.FB(VZF.I(29076)) && ((PYE)fileSystem.DB(VZF.I(29076))).GAB > 0)
            {
                flag = this.CopyFromArtworkData(fileSystem, output, size);
            }
            else
            {
                flag = this.CopyFromArtworkFolder(fileSystem, output, size);
            }
            return flag;
        }

        private bool CopyFromArtworkFolder(OYE fileSystem, Stream output, System.Drawing.Size size)
        {
            string text = string.Empty;
            // On major 8 and later, the path comes from the VZF.I(6763) pattern with one of two
            // folder prefixes and the OHB token. The first prefix is kept if FB finds the file
            // there; otherwise the second prefix is used unchecked, and the FB test below decides.
            if (this.owner.PS.VC.I.I.Major >= 8)
            {
                base.VF = 1;
                string artworkToken = this.track.OHB;
                // With an empty token, text stays empty and goes to the FB check below.
                if (!string.IsNullOrEmpty(artworkToken))
                {
                    text = string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, VZF.I(6763), VZF.I(29173), artworkToken);
                    if (!this.owner.PS.VC.I.FB(text))
                    {
                        text = string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, VZF.I(6763), VZF.I(29234), artworkToken);
                    }
                }
            }
            else
            {
                base.VF = 3;
                base.ZF();
                // On earlier versions the path combines the first prefix, the folder and file name
                // from PQF.I, and the full NHB value.
                if (!string.IsNullOrEmpty(this.track.NHB))
                {
                    string folder;
                    string fileName;
                    bool flag = PQF.I(this.track.NHB, out folder, out fileName);
                    base.ZF();
                    text = string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, VZF.I(29315), new object[]
                    {
                        VZF.I(29173),
                        folder,
                        fileName,
                        this.track.NHB
                    });
                }
            }
            // A path that FB does not find gives false, and nothing is written to output.
            if (!fileSystem.FB(text))
            {
                return false;
            }
            bool result;
            using (System.IO.Stream stream = fileSystem.DB(text))
            {
                // The copy runs as a KSK task with 524288 (512 × 1024) as its third argument, and
                // UE's verdict becomes the result.
                ITK item = KSK.I(stream, output, 524288);
                bool flag2 = base.UE(item);
                result = flag2;
            }
            return result;
        }

        private bool CopyFromArtworkData(OYE fileSystem, Stream output, System.Drawing.Size size)
        {
            base.VF = 1;
            bool result;
            using (System.IO.Stream stream = fileSystem.DB(VZF.I(29076)))
            {
                base.VF(20);
                // QHB is the start offset within the data file and RHB the byte count. For
                // example, QHB 4096 and RHB 30000 read bytes 4096 through 34095.
                long seek = stream.Seek(this.track.QHB, SeekOrigin.Begin);
                long length = this.track.RHB;
                // checked makes a length above int.MaxValue throw OverflowException instead of
                // wrapping to a wrong buffer size.
                byte[] array = new byte[checked((int)length)];
                base.VF(50);
                // Read is repeated until the buffer is full; a stream that ends early yields false.
                int offset = 0;
                int read;
                while (offset < array.Length && (read = stream.Read(array, offset, array.Length - offset)) > 0)
                {
                    offset += read;
                }
                if (offset < array.Length)
                {
                    return false;
                }
                // Only a completely filled buffer reaches output, so a short data file never
                // yields partial artwork.
                output.Write(array, 0, (int)array.Length);
                base.VF(100);
                result = true;
            }
            return result;
        }
    }
}
