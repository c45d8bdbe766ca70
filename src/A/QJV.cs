using System;
using System.Collections.Generic;
using System.Linq;

namespace A
{
    /// <summary>
    /// File access on the device. Every call fetches the file service from the connection again,
    /// through DeviceFiles.
    /// </summary>
    internal class QJV:TMP
    {
        internal const string DirectoryFileType = "S_IFDIR";
        
        private OJV iPhone;
        
        internal QJV(OJV iPhone)
        {
            this.iPhone = iPhone;
        }

        private RVL DeviceFiles
        {
            get
            {
                return iPhone.ZW.I;
            }
        }
        
        /// <summary>
        /// Shared by all instances. It joins paths with '/' as the separator.
        /// </summary>
        private static DeviceFileSystem fileSystem = new DeviceFileSystem();
        
        /// <summary>
        /// Gets the FileSys.
        /// </summary>
        /// <returns>FileSys.
        ///
        /// </returns>
        public HMP KL
        {
            get
            {
                return fileSystem;
            }
        }
        
        public XJN I(string fileId, KDN filePath, ZALRELIN.Device.SyncCompletedHandler handler, object state)
        {
            // Starts the transfer before returning the result to the caller.
            YMN asyncResult = DeviceFiles.BL(fileId, filePath, handler, state);
            asyncResult.PL();
            return asyncResult;
        }

        public XJN Z(string fileId, GDN filePath, ZALRELIN.Device.SyncCompletedHandler handler, object state)
        {
            YMN asyncResult = DeviceFiles.BL(fileId, filePath, handler, state);
            asyncResult.PL();
            return asyncResult;
        }
        
        /// <summary>
        /// Open a file to read or write
        /// </summary>
        /// <param name="filePath">the remote file to open</param>
        /// <param name="mode">the file mode</param>
        /// <param name="fileOptions">the file options</param>
        /// <returns>a Stream object for use to read/write the file</returns>
        public System.IO.Stream QL(string filePath, AKN mode, System.IO.FileOptions fileOptions)
        {
            return DeviceFiles.QL(filePath, mode, fileOptions);
        }
        
        /// <summary>
        /// Rename the file or directory
        /// </summary>
        /// <param name="fileId">file or directory path</param>
        /// <param name="newName">new name for this file or directory</param>
        /// <returns>true if rename successful, false otherwise</returns>
        public bool PL(string fileId, string newName)
        {
            // Builds the new path in the same directory. On Windows, Path.Combine and
            // GetDirectoryName produce backslashes, so they are converted: "/a/b.txt" renamed to
            // "c.txt" becomes "/a/c.txt".
            string newFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fileId), newName);
            newFilePath = newFilePath.Replace('\\', '/');
            return DeviceFiles.QL(fileId, newFilePath);
        }
        
        public XJN SL(string fileId, string copyingId, bool verify, ZALRELIN.Device.SyncCompletedHandler handler, object state)
        {
            return DeviceFiles.QL(fileId, copyingId, verify, handler, state);
        }

        /// <summary>
        /// Gets the size of the file or directory.
        /// </summary>
        /// <param name="filePath">the file or directory path</param>
        /// <returns>the size in bytes</returns>
        public long JL(string filePath)
        {
            // Returns 0 when no info is found, so a missing file and an empty file look the same.
            ZMP info = IL(filePath);
            if (info != null)
            {
                return info.DL;
            }
            return 0L;
        }

        /// <summary>
        /// Creates the a folder at the specified path.
        /// </summary>
        /// <param name="filePath">the path to create a directory at</param>
        /// <returns>true if create successful, false otherwise</returns>
        public bool AL(string filePath)
        {
            return DeviceFiles.SL(filePath);
        }
        
        public bool HL(string filePath)
        {
            return DeviceFiles.BL(filePath);
        }

        /// <summary>
        /// Deletes a file or a extended directory
        /// </summary>
        /// <param name="filePath">the file or directory path</param>
        /// <param name="extended">deletes also subdirectories if set to true</param>
        /// <returns>true for success, false otherwise</returns>
        public bool HL(string filePath, bool extended)
        {
            if (extended)
            {
                string[] children = DeviceFiles.QL(filePath);
                for (int childIndex = 0; childIndex < XAV.I(children); childIndex++)
                {
                    HL(children[childIndex], true);
                }
            }
            return DeviceFiles.BL(filePath);
        }

        /// <summary>
        /// Verifies that the file or directory exists.
        /// </summary>
        /// <param name="filePath">the file or directory path</param>
        /// <returns>true if the file or directory exists, false otherwise</returns>
        public bool XL(string filePath)
        {
            // The path counts as existing if either check succeeds.
            if (DeviceFiles.OL(filePath))
            {
                return true;
            }
            else if (DeviceFiles.PL(filePath))
            {
                return true;
            }
            return false;
        }

        public string NL(string filePath)
        {
            // Not implemented
            return string.Empty;
        }

        /// <summary>
        /// Gets the information for a specific file or directory
        /// </summary>
        /// <param name="filePath">the file or directory path</param>
        /// <returns>the FileInfo object containing information about the specified file or directory</returns>
        public ZMP IL(string filePath)
        {            
            // Returns null when the entry isn't found. The second argument is true when the count
            // from DeviceFiles.QL is above zero.
            RVL.IVL info = DeviceFiles.BL(filePath);
            if (info != null)
            {
               return new BJV(info, (int)XAV.I(DeviceFiles.QL(filePath)) > 0);
            }
            return null;
        }

        /// <summary>
        /// Gets the file and directory information for a specific path
        /// </summary>
        /// <param name="filePath">the directory path to look into</param>
        /// <returns>an array of FileInfo objects containing information about each file</returns>
        public ZMP[] ZL(string filePath)
        {
            System.Collections.Generic.List<ZMP> infos = new System.Collections.Generic.List<ZMP>();
            string fileId;
            string[] allFiles = DeviceFiles.BL(filePath);

            // IL may return null, and such entries are still added, so callers of these listings
            // can get null elements.
            for (int fileIndex = 0; fileIndex < XAV.I(allFiles); fileIndex++)
            {
                fileId = allFiles[fileIndex];
                infos.Add(IL(fileId));
            }

            return infos.ToArray();
        }

        public ZMP[] GL(string dir)
        {
            System.Collections.Generic.List<ZMP> infos = new System.Collections.Generic.List<ZMP>();
            string fileId;

            string[] files = DeviceFiles.QL(dir);
            for (int i = 0; i < XAV.I(files); i++)
            {
                fileId = files[i];
                infos.Add(IL(fileId));
            }

            return infos.ToArray();
        }

        public ZMP[] FL(string dir)
        {
            System.Collections.Generic.List<ZMP> infos = new System.Collections.Generic.List<ZMP>();
            string fileId;
            
            string[] files = DeviceFiles.VL(dir);
            for (int fileIndex = 0; fileIndex < XAV.I(files); fileIndex++)
            {
                fileId = files[fileIndex];
                ZMP info = IL(fileId);
                infos.Add(info);
            }
            return infos.ToArray();
        }
        
        public ZMP[] YL(string dir)
        {
            System.Collections.Generic.List<ZMP> infos = new System.Collections.Generic.List<ZMP>();
            string fileId;
            string[] files = DeviceFiles.QL(dir, MVL.DIRECTORY);
            
            for (int fileIndex = 0; fileIndex < XAV.I(files); fileIndex++)
            {
                fileId = files[fileIndex];
                ZMP info = IL(fileId);
                infos.Add(info);
            }

            return infos.ToArray();
        }
        
        public XJN BL(GDN exclude, string dir, System.Drawing.Size size, ZALRELIN.Device.SyncCompletedHandler handler, object state)
        {
            // Not implemented
            return null;
        }

        public XJN VL(string fileId, string newFilePath, ZALRELIN.Device.SyncCompletedHandler handler, VJP validatePredicate, object state)
        {
            // Starts the copy with the validation predicate before returning it.
            SVV args = new SVV(this, fileId, newFilePath, validatePredicate, handler, state);
            args.PL();
            return args;
        }

        /// <summary>
        /// Path helper that uses '/' as its separator.
        /// </summary>
        private class DeviceFileSystem : HMP
        {
            public string I(string workingDir, string subPath)
            {
                return KEN.DL(workingDir, subPath);
            }
            
            public char Z
            {
                get
                {
                    return '/';
                }
            }
        }
    }
}
