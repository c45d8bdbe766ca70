/*
 * Lists, removes and uploads ringtones on an iOS device through the device sandbox. GetRecords
 * reads a property list whose ringtones dictionary maps file names to metadata. It returns a media
 * record for each entry whose file exists in the ringtone folder. CopyToDevice returns a runner
 * that reads an input file's duration and title and adds a new entry to that dictionary. The
 * runner then copies the file to the device and rewrites the property list only after the copy
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using ZALRELIN.Device;
using Syromex.Multimedia.MetaTags;


namespace ZALRELIN.Device.IOS
{
    internal class GOF
    {

        private const string RingtoneLocalPath = "/iTunes_Control/Ringtones/";
        private const string iTunesFilePath = "/iTunes_Control/iTunes";
        private const string RingtonesPlistFilePath = "/iTunes_Control/iTunes/Ringtones.plist";
        XYE m_vdir;

        public GOF(XYE vdir)
        {
            m_vdir = vdir;
        }

        public ICollection<APF.MediaRecord> GetRecords()
        {
            List<APF.MediaRecord> list = new List<APF.MediaRecord>();
            OYE sandbox = m_vdir.Sandbox;
            // With no property list there are no ringtones, and an empty list is returned.
            if(sandbox.FileExists(VZF.I(24235)))
            {
                using(Stream reader = sandbox.OpenRead(VZF.I(24235)))
                {
                    TQK plist = TQK.Read(reader, XQK.Smart);
                    TQK dict = plist.GetDictionary(VZF.I(24312), StringComparison.Ordinal);
                    if(dict != null)
                    {
                        if(dict.Count > 0)
                        {
                            foreach(KeyValuePair<string, object> kvp in dict)
                            {
                            	// Each key is a file name inside the ringtone folder; entries
                            	// whose file is gone from the device are skipped.
                            	string p = RPK.Combine(VZF.I(24331), kvp.Key);
                                if(sandbox.FileExists(p))
                                {
                                    APF.MediaRecord info = new APF.MediaRecord();
                                    info.FileName = kvp.Key;
                                    info.Path = p;
                                    info.Extension = RPK.ExtractExtension(info.FileName);
                                    
                                    // Each value must itself be a dictionary; any other type
                                    // throws InvalidCastException.
                                    TQK v = (TQK)kvp.Value;
                                    info.Album = v.GetString(VZF.I(24384), string.Empty);
                                    info.Artist = v.GetString(VZF.I(24395), string.Empty);
                                    info.Genre = v.GetString(VZF.I(24408), string.Empty);
                                    info.Title = v.GetString(VZF.I(12090), string.Empty);
                                    info.Id = v.GetInt64(VZF.I(24419), 0);
                                    // Duration is stored in milliseconds, so 30500 becomes 30.5
                                    // seconds.
                                    info.Duration = v.GetInt32(VZF.I(24426), 0) / 1000.0;
                                    info.Category = MediaCategoryType.Ringtone;
                                    info.MediaType = MediaType.Audio;
                                    info.SyncId = info.Id;
                                    info.ArtworkId = string.Empty;
                                    info.AlbumSort = info.Album;
                                    info.ArtistSort = info.Artist;
                                    info.ComposerSort = string.Empty;
                                    info.TitleSort = info.Title;
                                    info.AlbumArtistSort = info.Artist;
                                    info.MimeType = HQK.DetectMimeType(info.Extension);

                                    GYE fileInfo = sandbox.GetFileSystemInfo(p);
                                    // Added time, modified time, size and year come from the
                                    // file's info and stay at their defaults if no info is
                                    // returned.
                                    if(fileInfo != null && fileInfo.IsExist)
                                    {
                                        info.AddedTime = fileInfo.CreationTime;
                                        info.ModifiedTime = fileInfo.ModifiedTime;
                                        info.FileSize = fileInfo.Length;
                                        info.Year = fileInfo.CreationTime.Year;
                                    }
                                    list.Add(info);
                                }
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns true when the file is already absent. Only the file is deleted, and GetRecords
        /// then skips its entry because the file check fails.
        /// </summary>
        public bool Remove(APF item)
        {
            bool ok = true;
            OYE sandbox = m_vdir.Sandbox;
            if(sandbox.FileExists(item.Path))
            {
                ok = sandbox.Remove(item.Path);
            }
            return ok;
        }

        public ITK CopyToDevice(UJL source, SyncCompletedHandler handler, object state)
        {
            return new RingtoneUploadRunner(m_vdir, source, handler, state);
        }

        /// <summary>
        /// Performs the upload in DoWork, waiting on the sandbox copy before it writes the property
        /// list.
        /// </summary>
        private class RingtoneUploadRunner: ITK
        {
            XYE m_vdir;
            UJL m_source;

            public RingtoneUploadRunner(XYE vdir, UJL source, SyncCompletedHandler handler, object state)
                : base(handler, state)
            {
                m_vdir = vdir;
                m_source = source;
            }

            protected override bool DoWork(object state)
            {
                bool ret = false;
                OYE sandbox = m_vdir.Sandbox;

                TQK dict;
                // Starts from the device's existing property list, or from a new one holding an
                // empty ringtones dictionary if none exists.
                if(sandbox.FileExists(VZF.I(24235)))
                {
                    using(Stream reader = sandbox.OpenRead(VZF.I(24235)))
                    {
                        dict = TQK.Read(reader);
                    }
                }
                else
                {
                    dict = new TQK();
                    dict.Add(VZF.I(24312), new TQK());
                }

                TQK rt = dict.GetDictionary(VZF.I(24312), StringComparison.Ordinal);
                // Covers a property list that exists but lacks the ringtones dictionary.
                if(rt == null)
                {
                    rt = new TQK();
                    dict.Add(VZF.I(24312), rt);
                }

                string inputPath = XRK.GetSourcePath(m_source);
                double duration = 0;
                string album = string.Empty;
                using(Stream inputStream = TRK.OpenStream(m_source.Open(FileOptions.RandomAccess)))
                {
                    AbstractMetaFile inputMedia = StreamMetaFile.Create(inputPath, inputStream);
                    duration = inputMedia.Properties.Duration.TotalMilliseconds;
                    album = inputMedia.Tag.Title;

                    // Without a title tag, the source file name without its extension is used as
                    // the ringtone name.
                    if( String.IsNullOrEmpty(album) )
                        album = RPK.ExtractFileNameNoExtension(inputPath);

                    // A duration of zero or less returns false without touching the device.
                    if(duration > 0 && !string.IsNullOrEmpty(album))
                    {
                        string fileName = ZAG.Concat(IVF.NewFileId(), VZF.I(24447));
                        // The entry is added in memory before the copy; it reaches the device only
                        // if the copy succeeds and the property list is written.
                        SetRingtoneEntry(rt, fileName, album, duration);
                        string outputPath = RPK.Combine(VZF.I(24331), fileName);

                        // Rewound so the copy starts from the first byte, wherever metadata
                        // reading left the position.
                        inputStream.Position = 0;
                        ITK transfer = sandbox.CopyFileFrom(outputPath, new QSK(inputStream, false), null, WZF.Empty);
                        ret = base.WaitFor(transfer);
                        if(ret)
                        {
                            using(HBF outputStream = sandbox.CreateWrite(VZF.I(24235)))
                            {
                                dict.Write(outputStream, XQK.Smart);
                            }
                        }
                    }
                }
                return ret;
            }

            /// <summary>
            /// Adds a dictionary under the new file name. It holds a newly acquired id, the same id
            /// as upper-case hexadecimal (255 becomes FF), the name, a false flag, and the duration
            /// in whole milliseconds truncated by the cast (30500.7 becomes 30500).
            /// </summary>
            private void SetRingtoneEntry(TQK info, string fileName, string name, double duration)
            {
                TQK dict = new TQK();
                info.Add(fileName, dict);
                long n = IVF.AquirePID();
                dict.Add(VZF.I(24419), n);
                dict.SetString(VZF.I(24456), n.ToString("X", CultureInfo.InvariantCulture));
                dict.SetString(VZF.I(12090), name);
                dict.Add(VZF.I(24472), false);
                dict.Add(VZF.I(24426), (long)duration);
            }
        }
    }
}
