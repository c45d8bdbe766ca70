/*
 * Lists, deletes and adds user ringtones on the device through the AFC file service, using binary
 * plist indexes that map file names to ringtone metadata. GetAllUserRingtones reads two indexes,
 * the device's own ringtone list and the purchases list. It builds a media record for each entry
 * whose file is present. On major version 13 and later, an index that names missing files is
 * rewritten to keep only the entries that were found. AddRingtonesTask returns an async task that
 * reads tags from a local file, uploads it under a random .m4r name and records it in the device
 * index. DeleteRingtones removes only the file, not its index entry.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Medias
{
    class Ringtones
    {
        const string RingtonesPlistPath = "iTunes_Control/iTunes/Ringtones.plist";
        AMDevice device;

        public Ringtones(AMDevice device)
        {
            this.device = device;
        }

        public ICollection<PlayableMedia.MediaRecord> GetAllUserRingtones()
        {
            var tonesList = new List<PlayableMedia.MediaRecord>();
            //Device->Ringtones
            ParseRingtones(RingtonesPlistPath, "iTunes_Control/Ringtones", tonesList);

            //Apple Account->Ringones
            ParseRingtones("Purchases/Ringtones.plist", "Purchases", tonesList);
            return tonesList;
        }

        /// <summary>
        /// Reads the index at listPath and appends a record to toneslist for each entry whose file
        /// exists under filesPath. It does nothing when there is no file service and only logs a
        /// warning when the index is missing.
        /// </summary>
        void ParseRingtones(string listPath, string filesPath, List<PlayableMedia.MediaRecord> toneslist)
        {
            AFCFileService afc = device.FileService;
            if (afc != null)
            {
                if (afc.FileExists(listPath))
                {
                    // newRingtones collects only the entries whose files exist; ringtones is
                    // replaced by the parsed dictionary, which may be null.
                    NSDictionary newRingtones = new NSDictionary();
                    NSDictionary ringtones = new NSDictionary();
                    using (Stream plistStream = afc.OpenRead(listPath))
                    {
                        NSDictionary ringtonesDict = NSDictionary.FromStream(plistStream, NSPropertyListFormat.Binary);
                        ringtones = ringtonesDict.TryGetValue("Ringtones", (NSDictionary)null);
                        if (ringtones != null && ringtones.Count > 0)
                        {
                            foreach (KeyValuePair<string, object> pair in ringtones)
                            {
                                string fileName = pair.Key;
                                // A key without an extension is treated as an m4r file, so the key
                                // "Tone1" with filesPath "iTunes_Control/Ringtones" is looked up
                                // as "iTunes_Control/Ringtones/Tone1.m4r".
                                if (string.IsNullOrEmpty(UnixPath.GetExtension(fileName)))
                                {
                                    fileName = UnixPath.CombineExtension(fileName, "m4r");
                                }
                                string tonePath = UnixPath.Combine(filesPath, fileName);
                                if (afc.FileExists(tonePath))
                                {
                                    var newTone = new PlayableMedia.MediaRecord();
                                    newTone.FileName = fileName;
                                    newTone.Path = tonePath;
                                    newTone.Extension = UnixPath.GetExtensionWithoutDot(newTone.FileName);

                                    NSDictionary rtdict = pair.Value as NSDictionary;
                                    newTone.Album = rtdict.TryGetValue("Album", "");
                                    newTone.Artist = rtdict.TryGetValue("Artist", "");
                                    newTone.Genre = rtdict.TryGetValue("Genre", "");
                                    newTone.Title = rtdict.TryGetValue("Name", "");
                                    newTone.Id = rtdict.TryGetValue("PID", 0L);
                                    newTone.UID = rtdict.TryGetValue("GUID", "");
                                    // Total Time is stored in milliseconds, so 30500 becomes a
                                    // duration of 30.5 seconds.
                                    double msducation = (int)rtdict.TryGetValue("Total Time", 0);
                                    newTone.Duration = msducation / 1000.0;
                                    newTone.Category = MediaCategoryType.Ringtone;
                                    newTone.MediaType = MediaType.Audio;
                                    // The index has no separate sync id or sort keys, so the PID
                                    // and the display fields are reused for them.
                                    newTone.SyncId = newTone.Id;
                                    newTone.ArtworkId = string.Empty;
                                    newTone.AlbumSort = newTone.Album;
                                    newTone.ArtistSort = newTone.Artist;
                                    newTone.ComposerSort = string.Empty;
                                    newTone.TitleSort = newTone.Title;
                                    newTone.AlbumArtistSort = newTone.Artist;

                                    newTone.MimeType = MimeTypes.MimeTypeByExtension(newTone.Extension);

                                    // Times, size and year are filled in only when the file info
                                    // reports the file exists; the year is taken from the creation
                                    // time.
                                    AFCFileInfo finfo = afc.GetFileInfo(tonePath);
                                    if (finfo != null && finfo.Exists)
                                    {
                                        newTone.AddedTime = finfo.CreationTime;
                                        newTone.ModifiedTime = finfo.LastWriteTime;
                                        newTone.FileSize = finfo.Length;
                                        newTone.Year = finfo.CreationTime.Year;
                                    }
                                    toneslist.Add(newTone);

                                    //Add Right Info to new ringtones
                                    newRingtones.Add(pair.Key, pair.Value);
                                }
                                else
                                {
                                    Loger.Warn(string.Format("Ringtone file '{0}' not exists", tonePath));
                                }
                            }
                        }
                        else
                        {
                            // A missing or empty Ringtones dictionary adds no records and only
                            // logs the whole parsed plist.
                            Loger.Warn("Ringtones.plist error: ", ringtonesDict.ToString());
                        }
                    }

                    try
                    {
                        // The index is rewritten only on version 13 or later, when it parsed and
                        // some entries were dropped. The old file is deleted first, and if that
                        // fails the index stays as it was. Exceptions are logged and swallowed so
                        // the records already collected are still returned.
                        if (device.Info.ProductVersion.Major >= 13 
                            && ringtones != null
                            && newRingtones.Count != ringtones.Count)
                        {
                            //Rewrite File
                            NSDictionary ToneDict = new NSDictionary();
                            ToneDict.Add("Ringtones", newRingtones);
                            if (afc.DeleteFile(listPath))
                            {
                                using (Stream plistStream = afc.Create(listPath))
                                {
                                    ToneDict.Save(plistStream, NSPropertyListFormat.Binary);
                                    plistStream.Close();
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Loger.WriteLine("Create new ringtones file failed", e);
                    }
                }
                else
                {
                    Loger.Warn(string.Format("'{0}' not exists", listPath));
                }
            }
        }

        /// <summary>
        /// Returns true when the file is already absent, and otherwise the result of deleting it;
        /// the index entry is left in place.
        /// </summary>
        public bool DeleteRingtones(PlayableMedia record)
        {
            bool success = true;
            AFCFileService afc = device.FileService;
            if (afc.FileExists(record.Path))
            {
                success = afc.DeleteFile(record.Path);
            }
            return success;
        }

        class AddRingtoneTask : AsyncTask
        {
            AMDevice device;
            IFileProvider tonesFile;

            public AddRingtoneTask(AMDevice device, IFileProvider tonesFile, SyncCompletedHandler completed, object userState) : base(completed, userState)
            {
                this.device = device;
                this.tonesFile = tonesFile;
            }

            protected override bool OnWork(object workUserState)
            {
                bool success = false;
                AFCFileService afc = device.FileService;
                NSDictionary ToneDict;
                // An existing index is read with the parser's default format detection; when there
                // is none, a fresh one with an empty Ringtones dictionary is built in memory.
                if (afc.FileExists(RingtonesPlistPath))
                {
                    using (Stream plistStream = afc.OpenRead(RingtonesPlistPath))
                    {
                        ToneDict = NSDictionary.FromStream(plistStream);
                    }
                }
                else
                {
                    ToneDict = new NSDictionary();
                    ToneDict.Add("Ringtones", new NSDictionary());
                }

                NSDictionary ringtonesDict = ToneDict.TryGetValue("Ringtones", (NSDictionary)null);
                // This also covers an existing index that lacks the Ringtones key.
                if (ringtonesDict == null)
                {
                    ringtonesDict = new NSDictionary();
                    ToneDict.Add("Ringtones", ringtonesDict);
                }

                string fileName = tonesFile.GetFileName();
                double duration = 0;
                string title = string.Empty;
                using (Stream tonesFileStream = tonesFile.OpenRead(FileOptions.RandomAccess).Buffered())
                {
                    try
                    {
                        // If tag reading fails, the error is logged and duration stays 0, so the
                        // file is rejected below. A missing title falls back to the file name, so
                        // "My Tone.m4a" gives "My Tone".
                        Syromex.Multimedia.MetaTags.AbstractMetaFile m = Syromex.Multimedia.MetaTags.StreamMetaFile.Create(fileName, tonesFileStream);
                        duration = m.Properties.Duration.TotalMilliseconds;
                        title = m.Tag.Title;
                    }
                    catch (Exception e)
                    {
                        Loger.WriteLine("TagFile failed: " + fileName, e);
                    }

                    if (string.IsNullOrEmpty(title))
                    {
                        title = UnixPath.GetFileNameWithoutExtension(fileName);
                    }

                    if (duration > 0 && !string.IsNullOrEmpty(title))
                    {
                        string fileNameOnDeivce = IOSUtils.GetRandomFileName();
                        fileNameOnDeivce = fileNameOnDeivce + ".m4r";
                        // The entry is added to the in-memory dictionary before the upload, but
                        // the index is saved only if the upload succeeds, so a failed upload
                        // leaves the device index unchanged.
                        AddRingoneEntry(ringtonesDict, fileNameOnDeivce, title, duration);

                        string destSendFile = UnixPath.Combine("iTunes_Control/Ringtones/", fileNameOnDeivce);
                        // Tag reading moved the stream, so it is rewound to send the whole file
                        // from its first byte.
                        tonesFileStream.Position = 0;
                        AsyncTask tasker = afc.PutFile(destSendFile, new StreamProvider(tonesFileStream, false), null, null);
                        success = base.ExecuteTask(tasker);
                        if (success)
                        {
                            //Save ToneDict to RingtonesPlistPath
                            using (IOSFileStream plistStream = afc.Create(RingtonesPlistPath))
                            {
                                ToneDict.Save(plistStream, NSPropertyListFormat.Binary);
                            }
                        }
                    }
                }
                return success;
            }

            /// <summary>
            /// Creates the index entry under the device file name. The GUID is the lowercase hex of
            /// the random PID, so a PID of 255 gives "ff". The duration is truncated to whole
            /// milliseconds, so 30500.7 is stored as 30500.
            /// </summary>
            void AddRingoneEntry(NSDictionary ringtonesDict, string fileName, string title, double msecduration)
            {
                NSDictionary toneDict = new NSDictionary();
                ringtonesDict.Add(fileName, toneDict);
                long pid = IOSUtils.GenerateRandomLongId();
                toneDict.Add("PID", pid);
                toneDict.Add("GUID", string.Format("{0:x}", pid));
                toneDict.Add("Name", title);
                toneDict.Add("Protected Content", false);
                toneDict.Add("Total Time", (long)msecduration);
            }
        }

        /// <summary>
        /// Only constructs the task; the upload and the index update happen when the task's work
        /// runs.
        /// </summary>
        public AsyncTask AddRingtonesTask(IFileProvider tonesFile, SyncCompletedHandler completed, object userState)
        {
            return new AddRingtoneTask(device, tonesFile, completed, userState);
        }

        public AMDevice Device
        {
            get
            {
                return device;
            }
        }
    }
}
