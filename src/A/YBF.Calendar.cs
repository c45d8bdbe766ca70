/*
 * ZBF makes sure a local copy of the calendar database exists and is recent, downloading it from
 * the device's MobileMediaFolder when forced, missing or stale. ACF sends the copy back to the
 * device, together with up to two companion files that are included only if they exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Device.IOS.Protocols;

namespace A
{
    internal class ZBF : YBF
    {
        private bool forceRefresh;

        public ZBF(OBF owner, bool forceRefresh, BKK callBack, object tag)
            : base(owner, callBack, tag)
        {
            this.forceRefresh = forceRefresh;
        }

        /// <summary>
        /// The copy is reused when APF.I of now against either its creation time or its last-write
        /// time is under 10 minutes. For example, a file written 3 minutes ago is not downloaded
        /// again.
        /// </summary>
        protected override bool I(object state)
        {
            bool needsDownload = this.forceRefresh;
            FileInfo fileInfo = new FileInfo(base.DatabasePath);
            if (!this.forceRefresh)
            {
                if (fileInfo.Exists)
                {
                    TimeSpan t = TimeSpan.FromMinutes((double)10);
                    DateTime now = DateTime.Now;
                    needsDownload = !(APF.I(now, fileInfo.CreationTime) < t || APF.I(now, fileInfo.LastWriteTime) < t);
                }
                else
                {
                    needsDownload = true;
                }
            }
            if (needsDownload)
            {
                YEB device = base.Owner.Device.PC;
                string path = YTK.I(BKF.I, device.I);
                GCB download = new GCB(device, AMDeviceResKey.MobileMediaFolder, path, null, null);
                bool succ = this.KE(download, null, TNK.Normal, 1.0);

                // FileInfo caches Exists and Length, so it must be refreshed after the download.
                fileInfo.Refresh();
            }
            // Success needs a file of at least 1024 bytes, so an empty or tiny download counts as
            // a failure.
            return fileInfo.Exists && fileInfo.Length >= 1024L;
        }
    }

    internal class ACF : YBF
    {
        public ACF(OBF owner, BKK callBack, object tag)
            : base(owner, callBack, tag)
        {
        }

        /// <summary>
        /// The database file is always in the list; the two files built from it with CPF.I are
        /// added only if they exist on disk.
        /// </summary>
        protected override bool I(object state)
        {
            bool succ = false;
            List<IMF> list;

            string text = CPF.I(base.DatabasePath, XNF.I(4660));
            string text2 = CPF.I(base.DatabasePath, XNF.I(4669));

            list = new List<IMF>();
            list.Add(new THF(base.DatabasePath, XNF.I(4678), null, null));
            if (File.Exists(text))
            {
                list.Add(new THF(text, XNF.I(4755), null, null));
            }

            if (File.Exists(text2))
            {
                list.Add(new THF(text2, XNF.I(4840), null, null));
            }
            
            // When QB is true, nothing is sent and the method returns false.
            if (!base.QB)
            {
                YEB device = base.Owner.Device.PC;
                SHF cmd = new SHF(device, list.ToArray(), null, null);
                succ = this.EE(cmd, null, TNK.Normal, 0.1);
            }
            base.YF();
            return succ;
        }
    }
}
