/*
 * Runs as a queued asynchronous job that reads the device's media records for one album, keeps
 * those whose artist text contains the requested artist name, and passes the match count and the
 * matching artist strings to the search callback. Progress is reported in two phases. The reading
 * phase is marked complete with weight 0.3. The transfer phase then raises the percent from 30
 * toward 100 as the records are scanned.
 */
namespace ZALRELIN.Device.Apple
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using ZALRELIN.Device;

    internal class ArtworkSearchEngine : AsyncOperation
    {
        private MediaLibrary device;
        private string album;
        private string artistName;
        private ValidateImageEventHandler searchCallback;

        public ArtworkSearchEngine(MediaLibrary device, string albumTitle, string artistName, ValidateImageEventHandler searchCallback, AsyncOperationCallback errorCallback, object asyncState) : base(errorCallback, asyncState)
        {
            this.device = device;
            this.album = albumTitle;
            this.artistName = artistName;
            this.searchCallback = searchCallback;
        }

        protected override bool Execute(object state)
        {
            bool isReadingStarted = base.StartProgress("CopyOperation.ReadingDatabase", 0);
            MediaItemInfo[] mediaItemRecords =  device.GetMediaItems(album);
            base.SetProgress("CopyOperation.ReadingDatabase", 0, 0.3, 0.0, AsyncThread.ThreadState.Completed);
            bool isTransferStarted = base.StartProgress("CopyOperation.Transfer", 0);
            
             // If the record array is null or empty, or the artist name is null or empty, no
             // callback fires, but the transfer phase is still completed and Execute returns true.
             if (null != mediaItemRecords)
             {
                 if ((mediaItemRecords.Length > 0) && !string.IsNullOrEmpty(this.artistName))
                {
                    List<string> list = new List<string>();
                    int num = 0;
                    int progressValue = 0;
                    // The 70 remaining percent points are spread over the records. With 7 records
                    // the step is 10, so index 3 reports 60, and the last index (6) reports 90.
                    double num3 =  70.0 / ((double) mediaItemRecords.Length);
                    for (int i = 0; i < mediaItemRecords.Length; i++)
                    {
                        // Cancelling only ends the scan early. The callback below still runs with
                        // the matches found so far.
                        if (base.IsCanceled)
                        {
                            break;
                        }
                        // This is a case-sensitive substring test. An artist matching on several
                        // records is added once per record, so the list can hold repeats and num
                        // equals the list length.
                        if (mediaItemRecords[i].Artist.Contains(this.artistName))
                        {
                            num++;
                            list.Add(mediaItemRecords[i].Artist);
                        }
                        progressValue = (int)(num3 * i) + 30;
                        if (progressValue <= 100)
                        {
                            base.SetPercent(progressValue);
                        }
                       
                    }
                    ValidateImageArgs args = new ValidateImageArgs(0, 1, 0, num, (ICollection)list);
                    if (this.searchCallback != null)
                    {
                        this.searchCallback(state, args);
                    }
                }
            }
            base.SetProgress("CopyOperation.Transfer", 0, 0.7, 0.0, AsyncThread.ThreadState.Completed);
            return true;
        }
    }
}
