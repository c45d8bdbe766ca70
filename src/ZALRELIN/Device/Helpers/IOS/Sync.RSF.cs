using System;
using System.Collections.Generic;
using System.IO;
namespace ZALRELIN.Device.Helpers.IOS
{
    /// <summary>
    /// Prepares the folders and files of the local device database.
    /// </summary>
    partial class RSF : ITK
    {
        private NYF device;
        private EJL root;
        private EJL mediaRoot;
        /// <summary>
        /// True from major version 10; it only affects HashPath.
        /// </summary>
        private bool hashedFolders;
        /// <summary>
        /// True from major version 8, so any device that hashes folders also uses the new layout.
        /// </summary>
        private bool newLayout;
        /// <summary>
        /// Replaced on every run of I, either by the shared map from device.YB or by a new empty
        /// one.
        /// </summary>
        private Dictionary<string, 
        MAF> files;
        /// <summary>
        /// Initialize a new <see cref="RSF"/> instance.
        /// </summary>
        /// <param name="device">
        /// The <see cref="NYF"/> instance to send and receive data to/from.
        /// </param>
        /// <param name="root">
        /// The root directory.
        /// </param>
        /// <param name="mediaRoot">
        /// The media root directory.
        /// </param>
        /// <param name="handler">
        /// The optional handler
        /// to be invoked when the asynchronous operation has completed.
        /// </param>
        /// <param name="userState">The user-data state for the operation.</param>
        public RSF(NYF device, EJL root, EJL mediaRoot,
            ZALRELIN.Device.SyncCompletedHandler handler,
            object userState)
            : base(handler, userState)
        {
            this.device = device;
            this.root = root;
            this.mediaRoot = mediaRoot;
            hashedFolders =
                device.VC.I.I.Major >= 10;
            newLayout =
                device.VC.I.I.Major >= 8;
        }
        protected override bool I(object arg)
        {
            bool success = false;
            // In this branch FixFolders runs over the shared map and no child operation is run, so
            // the result is always true.
            if (device.YB.Z)
            {
                files =
                    device.YB.GB;
                FixFolders();
                success = true;
            }
            else
            {
                files = new
                    Dictionary<string, MAF>();
                FixFolders();
                IJL mediaRootFolder = KAF.I(
                    device.VC, root, true);
                success = base.UE(SAF.VF(mediaRootFolder, (ICollection<MAF>)files.Values, true));
            }
            return success;
        }
        /// <summary>
        /// Translate a given path to its location below the media root.
        /// </summary>
        private IJL GetMediaPath(string path)
        {
            return mediaRoot.IF(
                HashPath(path));
        }
        /// <summary>
        /// Only long names are hashed: with hashedFolders on, a 24-character name goes through QE.I
        /// with its first two characters and the full name; a 20-character, empty or null name
        /// comes back unchanged.
        /// </summary>
        private string HashPath(string path)
        {
            if (hashedFolders)
            {
                if (!String.IsNullOrEmpty(path))
                {
                    if (path.Length > 20)
                    {
                        return ((PJL)mediaRoot).QE.I(
                            path.Substring(0, 2), path);
                    }
                }
            }
            return path;
        }
        /// <summary>
        /// Both layouts register the same root and directory entries first. Only the new layout
        /// creates missing config files and passes true for them; the old layout passes false and
        /// creates nothing.
        /// </summary>
        private void FixFolders()
        {
            string baseName = VZF.I(5658);
            if (newLayout)
            {
                VF(baseName, string.Empty, (AJL)null, NAF.Root, (ushort)16841);
                VF(baseName, VZF.I(5679), (AJL)null, NAF.Root, (ushort)16841);
                VF(baseName, VZF.I(67273),
                    (AJL)null, NAF.Directory, (ushort)16832);
                IJL oldDevice = root.IF(ZOK.I(VZF.I(5221), VZF.I(6450), VZF.I(6467)));
                VF(baseName, VZF.I(67306),
                    (HJL)oldDevice, NAF.File, true, 33188u);
                IJL config = root.IF(ZOK.I(VZF.I(5221), VZF.I(6450), VZF.I(67375)));
                // An empty file is created when missing so the entry registered next refers to an
                // existing file; the using block only creates and closes it, and DF is then called
                // on it.
                if (!((JJL)config).FJ)
                {
                    using (VRK.AB((YIL)config))
                    {
                    }
                    ((PJL)config).DF();
                }
                VF(baseName, VZF.I(67418),
                    (HJL)config, NAF.File, true, 33188u);
                config = root.IF(ZOK.I(VZF.I(5221), VZF.I(6450), VZF.I(67495)));
                if (!((JJL)config).FJ)
                {
                    using (VRK.AB((YIL)config))
                    {
                    }
                    ((PJL)config).DF();
                }
                VF(baseName, VZF.I(67538), (HJL)config, NAF.File, true, 33188u);
                config = root.IF(ZOK.I(VZF.I(5221), VZF.I(6450), VZF.I(6467)));
                if (!((JJL)config).FJ)
                {
                    XRK.I((UJL)oldDevice, config, true);
                }
                VF(baseName, VZF.I(67306),
                    (HJL)config, NAF.File, true, 33188u);
            }
            else
            {
                VF(baseName, string.Empty, (AJL)null, NAF.Root, (ushort)16841);
                VF(baseName, VZF.I(5679), (AJL)null, NAF.Root, (ushort)16841);
                VF(baseName, VZF.I(67273),
                    (AJL)null, NAF.Directory, (ushort)16832);
                IJL oldDevice = root.IF(ZOK.I(VZF.I(5221), VZF.I(6450), VZF.I(6467)));
                VF(baseName, VZF.I(67306),
                    (HJL)oldDevice, NAF.File, true, 33188u);
                oldDevice = root.IF(ZOK.I(VZF.I(5221), VZF.I(6450), VZF.I(67375)));
                VF(baseName, VZF.I(67418),
                    (HJL)oldDevice, NAF.File, false, 33188u);
                oldDevice = root.IF(ZOK.I(VZF.I(5221), VZF.I(6450), VZF.I(67495)));
                VF(baseName, VZF.I(67538),
                    (HJL)oldDevice, NAF.File, false, 33188u);
            }
        }
        /// <summary>
        /// Registers each parent before the path itself, with created stopping repeat work: "a/b/c"
        /// registers a, then a/b, then a/b/c. A parent already in created stops the recursion, but
        /// the current path is still registered.
        /// </summary>
        private void CreateParents(string baseName, string path,
            Dictionary<string, string> created)
        {
            string directoryName = Path.GetDirectoryName(path).Replace(
                VZF.I(67615), VZF.I(12683));
            if (!String.IsNullOrEmpty(directoryName))
            {
                if (!created.ContainsKey(directoryName))
                {
                    created.Add(directoryName, directoryName);
                    CreateParents(baseName, directoryName, created);
                }
            }
            VF(baseName, path, (AJL)null, NAF.Directory, (ushort)16832);
        }
        /// <summary>
        /// The copy happens only when the source exists, and copy errors are logged and swallowed.
        /// The destination path is returned either way, so callers cannot tell whether a file was
        /// copied.
        /// </summary>
        private HJL CopyToMediaPath(
            string pathName, HJL source)
        {
            IJL devPath = GetMediaPath(pathName);
            try
            {
                if (((JJL)source).FJ)
                {
                    XRK.I((UJL)source, devPath, true);
                }
            }
            catch (Exception ex)
            {
                VPK.I(VZF.I(5970), ex);
            }
            return devPath;
        }
    }
}
