/*
 * Reads voice recordings from a host-side copy of the device's recordings database and turns each
 * row into a media record. ParseDbFile runs one query ordered by added date. GetRecords maps each
 * row, filling in the title, file name, device path, MIME type and fixed audio and recording
 * categories. It then asks the device sandbox for each file's size and modification time.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ZALRELIN.Device;


namespace ZALRELIN.Device.IOS
{
    class DOF
    {
        private class RecordRow
        {
            public long Id;
            public long SyncId;
            public DateTime AddedTime;
            public double Duration;
            public string Title;
            public string Path;
        }
        
        private const string RecordLocalPath = "/Recordings/";
        private static readonly string RecordsQuery = "select Z_PK, Z_SYNC_ID, " +
            "ZCLOUDIDTRACKID, ZBACKINGFILE, " +
            "ZADDEDDATE, ZUUID, ZDURATION, " +
            "ZTITLE from ZSRRECORDEDAUDIO order by ZADDEDDATE";

        XYE m_vdir;
        string m_dbPath;

        public DOF(XYE vdir, string dbPath)
        {
            m_vdir = vdir;
            m_dbPath = dbPath;
        }

        /// <summary>
        /// Derives the same host path that BOF copies the database to, so it reads a copy made
        /// earlier.
        /// </summary>
        public DOF(XYE vdir)
        {
            m_vdir = vdir;
            
            string fl = Path.Combine(HVF.Default, Path.Combine(vdir.DeviceId, VZF.I(20700)));
            m_dbPath = Path.Combine(fl, VZF.I(23677));
        }

        public ICollection<APF.MediaRecord> GetRecords()
        {
            List<APF.MediaRecord> list = new List<APF.MediaRecord>();
            // A missing database yields an empty list rather than an error.
            if(File.Exists(m_dbPath))
            {
                IList<RecordRow> records = ParseDbFile();
                if(records.Count > 0)
                {
                    OYE sandbox = this.m_vdir.Sandbox;
                    foreach(RecordRow r in records)
                    {
                        APF.MediaRecord entry = new APF.MediaRecord();
                        entry.Id = r.Id;
                        entry.SyncId = r.SyncId;
                        // A non-zero sync id replaces the row key as Id: row key 12 with sync id 0
                        // keeps Id 12, while sync id 7 gives Id 7.
                        if(r.SyncId != 0)
                        {
                        	entry.Id = r.SyncId;
                        }
                        
                        entry.Title = r.Title;
                        
                        entry.FileName = RPK.ExtractFileName(r.Path);
                        // An untitled recording takes its file name without the extension as its
                        // title.
                        if (string.IsNullOrEmpty(r.Title)) {
							entry.Title = RPK.ExtractFileNameNoExtension(entry.FileName);
                        }
                        
                        // The device path is rebuilt from a fixed folder plus the file name, so
                        // the directory part of the stored path is not used.
                        entry.Path = RPK.Combine(VZF.I(23704), entry.FileName);
                        entry.Extension = RPK.ExtractExtension(entry.FileName);
                        entry.MimeType = HQK.DetectMimeType(entry.Extension);
                        entry.Duration = r.Duration;
                        entry.MediaType = MediaType.Audio;
                        entry.Category = MediaCategoryType.Recording;
                        entry.Artist = m_vdir.DeviceInfo.DeviceName;
                        entry.Album = BJN.GetString(VZF.I(23729), VZF.I(23766));

                        entry.Genre = BJN.GetString(VZF.I(23789), VZF.I(23826));
                        entry.Year = r.AddedTime.Year;
                        entry.ArtworkId = string.Empty;
                        entry.ComposerSort = string.Empty;
                        entry.TitleSort = entry.Title;
                        entry.AlbumSort = entry.Album;
                        entry.ArtistSort = entry.Artist;

                        entry.AddedTime = r.AddedTime;

                        GYE fileInfo = sandbox.GetFileSystemInfo(entry.Path);
                        // Modification time and size stay at their defaults when the sandbox
                        // returns no info or reports the file missing; the record is still added.
                        if(fileInfo != null)
                        {
                            if(fileInfo.IsExist)
                            {
                                entry.ModifiedTime = fileInfo.ModifiedTime;
                                entry.FileSize = fileInfo.Length;
                            }
                        }
                        list.Add(entry);
                    }
                }
            }
            return list;
        }

        private IList<RecordRow> ParseDbFile()
        {
            List<RecordRow> v = new List<RecordRow>();

            // The connection is disposed in finally; a failing query still passes its exception on
            // to GetRecords.
            ZKK sl = new ZKK(m_dbPath);
            try
            {
                v = sl.Query<RecordRow>(RecordsQuery);
            }
            finally
            {
                if(sl != null)
                {
					sl.Dispose();
                }
            }
            return v;
        }
    }
}
