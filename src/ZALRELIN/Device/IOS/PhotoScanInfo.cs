/*
 * Mutable record of a photo's name, directory, id, creation time text and icon; artworkid starts
 * at -1.
 */
using System.Drawing;

namespace ZALRELIN.Device.IOS
{
    public class PhotoScanInfo
    {
        public string photoname;
        public string photoDir;
        public int artworkid;

        public string createtime;

        public Bitmap Icon;

        public PhotoScanInfo()
        {
            this.Icon = null;
            this.artworkid = -1;
        }
    }
}
