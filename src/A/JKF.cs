/*
 * Collects files to copy to the device in files, keyed by string. When connection.XC is true, the
 * dictionary from YB.GB is used as it stands and no copy is started. Otherwise a fresh dictionary
 * is filled, and UE runs the task SAF.VF builds from KAF.I's copy file and all collected values.
 * VF() passes the root folder "/" entries and three data files (Bookmarks.plist, Video-Roll,
 * Video-Stream) to VF overloads, first creating the two video files when FJ is false. ams rewrites
 * long names on devices whose major version is 10 or above.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.IO;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Databases;
using ZALRELIN.IO.FNS;
using ZALRELIN.Device.IOS.Protocols.Data;

namespace A
{
    /// <summary>
    /// 书签
    /// </summary>
    internal partial class JKF : ITK
    {
        private NYF connection;
        private EJL file;
        private EJL libFile;
        private bool isHigher;
        private Dictionary<string, MAF> files;
        public JKF(NYF connection,EJL file,EJL libFile,
            SyncCompletedHandler com, object pra)
            : base(com, pra)
        {
            this.connection = connection;
            this.file = file;
            this.libFile = libFile;
            // Major version 10 or above turns on the path rewrite in ams; lower versions use names
            // unchanged.
            this.isHigher = connection.VC.I.I.Major >= 10;
        }

        protected override bool I(object pra)
        {
            bool done = false;
            if(connection.XC)
            {
                this.files = connection.YB.GB;
                this.VF();
                done = true;
            }
            else
            {
                this.files = new Dictionary<string, MAF>();
                this.VF();

                // 创建副本文件。
                IJL copyFile = KAF.I(this.connection.VC, this.file, true);

                done = this.UE(SAF.VF(
                    copyFile, this.files.Values, true));
            }
            return done;
        }

       
        private IJL VF(string path)
        {
            return libFile.IF(ams(path));
        }

        private string ams(string path)
        {
            if (isHigher)
            {
                if (false == String.IsNullOrEmpty(path))
                {
                    // Only names longer than 20 characters are rewritten: the first two characters
                    // become a parent folder via Path.Combine, e.g. "abcdefghijklmnopqrstuv"
                    // becomes "ab" joined with the full name. Null, empty and shorter names pass
                    // through.
                    if (path.Length > 20)
                    {
                        return Path.Combine(path.Substring(0, 2), path);
                    }
                }
            }

            return path;
        }

        private void VF()
        {
            string luckyFolder = "/";

            this.VF(luckyFolder, string.Empty,
                null, NAF.I, (ushort)0x41C9);
            this.VF(luckyFolder, "AppDomain",
                null, NAF.I, (ushort)0x41C9);
            this.VF(luckyFolder, "AppDomain-com.apple.mobileslideshow",
                null, NAF.Z, (ushort)0x41C0);

            IJL iPhotoFile = this.file.IF(
                ZOK.I("Data", "Shared", "Bookmarks.plist"));
            this.VF(luckyFolder, "Library/Media/Photos/Thumbs",
                iPhotoFile, NAF.GB, true, 0x81A4);

            IJL iVideoFile = this.file.IF(
                ZOK.I("Data", "Shared", "Video-Roll"));
            if (false == iVideoFile.FJ)
            {
                using (VRK.AB(iVideoFile))
                { }
            }
            this.VF(luckyFolder, "Library/Media/Videos",
                iVideoFile, NAF.GB, true, 0x81A4);

            IJL iStreamVideoFile = this.file.IF(
                ZOK.I("Data", "Shared", "Video-Stream"));
            if (false == iStreamVideoFile.FJ)
            {
                using (VRK.AB(iStreamVideoFile))
                { }
            }
            this.VF(luckyFolder, "Library/Media/Videos/Stream",
                iStreamVideoFile, NAF.GB, true, 0x81A4);
        }

        /// <summary>
        /// Recursive: each non-empty value derived through RPK.AB and RPK.FB is added to
        /// tcBillFiles and handled before the entry for path itself. The dictionary stops repeats,
        /// and an empty result ends the recursion.
        /// </summary>
        private void VF(string luckPath, string path,
            Dictionary<string, string> tcBillFiles)
        {
            string newPath = RPK.FB(RPK.AB(path));

            if (false == String.IsNullOrEmpty(newPath))
            {
                if (false == tcBillFiles.ContainsKey(newPath))
                {
                    tcBillFiles.Add(newPath, newPath);
                    this.VF(luckPath, newPath, tcBillFiles);
                }
            }

            this.VF(luckPath, path, null, NAF.Z,
                (ushort)0x41C0);
        }

        private HJL VF(string path, HJL file)
        {
            IJL modelFile = VF(path);

            // 复制文件。
            try
            {
                // Copies only when the source's FJ is true. A thrown exception is passed to VPK.I
                // with a fixed message and not rethrown, and modelFile is returned either way.
                if (file.FJ)
                {
                    XRK.I(file, modelFile, true);
                }
            }
            catch (Exception xe)
            {
                VPK.I("请查看您的iPad/iPhone的存储空间是否足够或者有其他同步任务在进行。", xe);
            }

            return modelFile;
        }
    }
}
