/*
 * Chooses which camera-roll files a device backup copies. The constructor passes one database
 * entry and four absolute media directories to BackupHandler, and asks for completion on all
 * files. In incremental checks, a file the base rejects is still taken if it is a regular file in
 * the camera-roll domain, its path starts with one of the relative media prefixes, and it is not
 * yet in the source at its backup path. After a used file-type match, the SQLite -wal and -shm
 * companions of Photo/Photos.sqlite are deleted from storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    internal class CameraPhotoBackupHandler : BackupHandler
    {
        private AMDevice device;

        internal const string CameraRollDomain = @"CameraRollDomain";

        /// <summary>
        /// This has a single entry. Its value is the Photo/Photos.sqlite location whose companion
        /// files OnAfterBackupFile removes.
        /// </summary>
        private readonly static Dictionary<string, string> dbfiles = new Dictionary<string, string>{
            {"12b144c0bd44f2b3dffd9186d3f9c05b917cee25", @"Photo/Photos.sqlite"}
        };

        /// <summary>
        /// These are absolute device paths handed to the base class as include directories. Each
        /// has an empty value.
        /// </summary>
        private readonly static Dictionary<string, string> dbincludeDirs = new Dictionary<string, string> {
          #region Media
            {@"/var/mobile/Media/DCIM/", ""},
            {@"/var/mobile/Media/PhotoData/Thumbnails/", ""},
            {@"/var/mobile/Media/PhotoData/Metadata/", ""},
            {@"/var/mobile/Media/PhotoData/Mutations/", ""},
        #endregion
        };
        /// <summary>
        /// These are the same four folders, relative to the camera-roll domain. Only
        /// OnCheckIncBackupFile uses them, to match fileRecord.Path.
        /// </summary>
        private readonly static Dictionary<string, string> mincludeDirs = new Dictionary<string, string> {
          #region Media
        {@"Media/DCIM/", ""},
        {@"Media/PhotoData/Thumbnails/", ""},
        {@"Media/PhotoData/Metadata/", ""},
        {@"Media/PhotoData/Mutations/", ""},
        #endregion
        };

        public CameraPhotoBackupHandler(AMDevice device)
            : base(dbfiles, dbincludeDirs, CompleteWhith.All)
        {
            this.device = device;
        }

        public override void OnAfterBackupFile(BackupFileEventArgs e)
        {
            base.OnAfterBackupFile(e);
            // Cleanup runs only when the matched entry was actually used and matched as a file.
            if (e.UseFile && e.MatchType == BackupFileMatchType.File)
            {
                storage.DeleteFile(storage.PathUtils.Combine("Photo", "Photos.sqlite-wal"));
                storage.DeleteFile(storage.PathUtils.Combine("Photo", "Photos.sqlite-shm"));
            }
        }
        public override bool OnCheckIncBackupFile(MBFileRecord fileRecord)
        {
            bool useFile = base.OnCheckIncBackupFile(fileRecord);
            if (!useFile)
            {
                if (fileRecord.Type == FileSystemType.File)
                {
                    string key = fileRecord.Key;
                    string domain = fileRecord.Domain;
                    string path = fileRecord.Path;
                    if (domain == CameraRollDomain)
                    {
                        foreach (KeyValuePair<string, string> p in mincludeDirs)
                        {
                            // The first matching prefix decides the result, and break stops the
                            // loop.
                            if (path.StartsWith(p.Key))
                            {
                                string pathNeed = GetBackupFilePath(key);
                                // A matching file is taken only when nothing exists yet at its
                                // backup path in the source, so a file already copied is skipped.
                                useFile = !source.FileExists(pathNeed);
                                break;
                            }
                        }

                    }
                }
            }
            return useFile;
        }
    }

}
