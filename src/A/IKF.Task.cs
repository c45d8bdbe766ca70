/*
 * Writes changed bookmarks back. Save(XYE) opens the bookmark file at CKF's path under a ZNK, and
 * Save(XYE, string) applies each HKF update to it through HC. The file then goes to the device
 * through SyncGroups or XF, chosen by connect.I.BB. A failed save sets the bookmark state to
 * FauledToLoad. The RB flag stops the update loop early and skips the device step in SyncGroups.
 */
using System.Collections.Generic;
using System.IO;

using ZALRELIN.Device;
using ZALRELIN.Multimedia;

using ZALRELIN.Host;
using ZALRELIN.IO;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.Protocols.Data;
using ZALRELIN.Device.IOS.DeviceLinks;
using ZALRELIN.Utilities;
using ZALRELIN.IO.FINN;


namespace A
{
    /// <summary>
    /// 写回书签库命令。
    /// </summary>
    internal partial class IKF : ITK
    {
        private XJF book;
        private ICollection<HKF> updates;

        public IKF(XJF book,
            ICollection<HKF> chs, SyncCompletedHandler com, object pra)
            : base(com, pra)
        {
            this.book = book;
            this.updates = chs;
        }

        private bool Save(XYE connect)
        {
            bool done = false;
            // 获取文件。
            string path = CKF.GetFilePath(connect);
            using (ZNK file = new ZNK(path))
            {
                // isDone keeps the result of file.I(); the finally block touches the ZNK again
                // only when that call returned true.
                bool isDone = file.I();

                try
                {
                    done = this.Save(connect, path);
                }
                finally
                {
                    if (isDone)
                    {
                        // On success AB is called. On failure the state becomes FauledToLoad
                        // first, and AB runs only if Z returns true.
                        if (done)
                        {
                            file.AB();
                        }
                        else
                        {
                            this.book.SS.SyncState = ZGK.FauledToLoad;

                            if (file.Z())
                            {
                                file.AB();
                            }
                        }
                    }
                }
            }

            return done;
        }

        private bool Save(XYE connect, string path)
        {
            bool done = true;
            // Read once before the file is opened; it picks the device sync path below.
            bool retry = connect.I.BB;

            using (FSB file = new FSB(path, this.book.PS.VC.I.I))
            {
                // When file.I is false, nothing is written and the save fails with state
                // FauledToLoad.
                if (file.I)
                {
                    // DB runs before the loop and EB runs in finally, so the two calls stay paired
                    // even if an update throws.
                    file.DB();

                    // 保存到本地。
                    try
                    {
                        // VF is the update count plus one, e.g. 3 updates give 4. ZF then runs
                        // once per processed update, and once more in SyncGroups.
                        this.VF = this.updates.Count + 1;
                        foreach (HKF item in this.updates)
                        {
                            if (this.RB)
                            {
                                break;
                            }

                            bool record = item.HC(file);

                            // done starts true and is combined with |=, so a false result from HC
                            // leaves it true.
                            done |= record;

                            this.ZF();

                        }
                    }
                    finally
                    {
                        file.EB();
                    }

                    if (done)
                    {
                        // 同步设备。
                        if (retry)
                        {
                            done = this.SyncGroups(connect, path);
                        }
                        else
                        {
                            done = this.XF(connect, path);
                        }
                    }
                }
                else
                {
                    this.book.SS.SyncState = ZGK.FauledToLoad;
                    done = false;
                }
            }

            return done;
        }

        private bool SyncGroups(XYE connect, string file)
        {
            bool done = false;

            List<RXF> groupPath;


            // Both extra paths are derived from the bookmark file path with ZAG.I.
            string volPath = ZAG.I(file, "BookVolatile.plist");
            string savePath = ZAG.I(file, "BookSavable.plist");

            // Three LSF groups are sent in the order Bookmarks, Interactive, No-Sync. A missing
            // file is replaced by an empty MemoryStream, so each group is still present.
            groupPath = new List<RXF>();
            groupPath.Add(
                new LSF(file, "Bookmarks", null, WZF.I));
            if (File.Exists(volPath))
            {
                groupPath.Add(
                    new LSF(volPath, "Interactive", null, WZF.I));
            }
            else
            {
                groupPath.Add(
                    new LSF(new MemoryStream(), true, "Interactive", null, WZF.I));
            }

            if (File.Exists(savePath))
            {
                groupPath.Add(
                    new LSF(savePath, "No-Sync", null, WZF.I));
            }
            else
            {
                groupPath.Add(
                    new LSF(new MemoryStream(), true, "No-Sync", null, WZF.I));
            }

            if (this.RB == false)
            {
                // 同步文件。
                KSF syncFile = new KSF(connect, groupPath, null, WZF.I);
                done = this.VE(syncFile);

                // YB.GB is called with this task and true only after the KSF run succeeds.
                if (done)
                {
                    this.book.PS.YB.GB(this, true);
                }
            }

            // ZF runs whether or not the sync took place.
            this.ZF();

            return done;
        }

        protected override bool I(object pra)
        {
            bool done = false;

            NYF photo = this.book.PS;
            XYE connect = photo.VC;

            done = this.Save(connect);

            return done && base.I(pra);
        }
    }
}
