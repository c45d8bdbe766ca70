/*
 * Drives a guard app on the device to find similar photos. GuardAppReady loops until the app is
 * found installed by opening its container over house arrest, then reads its profiles flag. It
 * then loops until the app's service reports photo access and a running state. SearchSimilarPhotos
 * needs the client that this connect step creates: it sends a date-range request, polls for
 * completion after a denial reply, and turns the returned rows into an array of string lists
 * stored in Result. Cancel and Dispose both release the file service and the app client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Photos
{
    class SimilarPhotoProtocols : AsyncTask
    {
        private const string TGGuardApp = "com.syromex.mobilegoforios";
        private const string GuardAppProfiles = "/Documents/PhotoSync/appProfiles.plist";

        private AMDevice device;
        /// <summary>
        /// Supplies the date range for the search packet.
        /// </summary>
        protected PhotoParam param;

        private AppGuardService camerclient;
        private AFCFileService fileSystem;
        /// <summary>
        /// Holds the last reply of the completion poll, which SearchSimilarPhotos reads after
        /// GetSearchResult returns.
        /// </summary>
        private NSDictionary searchResultPacket;

        public SimilarPhotoProtocols(AMDevice device, PhotoParam param, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.device = device;
            this.param = param;
        }

        private bool InitAppFile()
        {
            try
            {
                using (LookupAppTask ins = new LookupAppTask(device, TGGuardApp, null, null))
                {
                    // The app counts as installed only when the lookup succeeds and its reply
                    // holds an entry under LookupResult for the app's bundle id.
                    if (ExecuteTask(ins) && ins.AppInfo.TryGetDict(string.Format("LookupResult/{0}", TGGuardApp), null) != null)
                    {
                        // The house-arrest service is created once and reused across retries, and
                        // each call starts it again.
                        if (fileSystem == null)
                        {
                            fileSystem = new HouseArrestService(device, TGGuardApp);
                        }
                        return fileSystem.Start();
                    }
                }

                return false;
            }
            catch (ServiceStartException ssEx)
            {
                Loger.WriteLine("InitAppFile TG Guard failed:", ssEx);
                return false;
            }
        }
        private bool IsGuardAppProfiles()
        {
            bool result = false;
            if (fileSystem != null && fileSystem.Started && fileSystem.FileExists(GuardAppProfiles))
            {
                using (Stream fs = fileSystem.OpenRead(GuardAppProfiles))
                {
                    // The flag is the Profiles boolean of the app's plist, and it is false when
                    // the key is absent. A missing file or a stopped service also gives false.
                    result = NSDictionary.FromStream(fs).TryGetValue("Profiles", false);
                }
            }

            return result;
        }

        private void AppInstallReady()
        {
            bool isInstall = true;
            bool isNoInstall = false;
            Loger.WriteLine("Begin App Ready", LogLevel.Debug);
            // Retries with no delay and raises a not-installed step on each failure, until the app
            // is found or CanContinue turns false.
            do
            {
                isInstall = InitAppFile();
                if (isInstall)
                {
                    Loger.WriteLine("TG App Guard is Installed!", LogLevel.Debug);
                    OnStepChanged("InstalledTunesGoiOSGuard");
                    break;
                }
                else
                {
                    isNoInstall = true;
                    Loger.WriteLine("TG App Guard is not Installed!", LogLevel.Debug);
                    OnStepChanged("NoInstallTunesGoiOSGuard");
                }

            } while (CanContinue);

            // The profiles check runs only when the app was found on the first attempt. If any
            // attempt failed, the check is skipped even after a later success.
            if (isInstall && !isNoInstall)
            {
                if (IsGuardAppProfiles())
                {
                    Loger.WriteLine("TG App Guard Profiles Installed!", LogLevel.Debug);
                    OnStepChanged("InstalledAppProfiles", TaskStep.Unknow, TaskCompletedStatus.Completed);
                }
                else
                {
                    Loger.WriteLine("TG App Guard Profiles not Installed!", LogLevel.Debug);
                    OnStepChanged("NoInstalledAppProfiles");
                }
            }


            Loger.WriteLine("End App Ready", LogLevel.Debug);

        }

        private AppGuardErrorCode ConnectGuardApp()
        {
            Loger.WriteLine("Start App Run ", LogLevel.Debug);

            AppGuardErrorCode errCode = AppGuardErrorCode.Props_ServerError;

            // Loops until the app answers a running query, asked once photo access is granted or
            // the access query gives a code other than the two denials, or until the task stops;
            // the last error code is what the caller sees.
            do
            {
                // The client is created once and kept for the search that follows.
                if (camerclient == null)
                {
                    camerclient = new AppGuardService(device.Id);
                }
                errCode = camerclient.QueryAccessPhoto();
                if (errCode == AppGuardErrorCode.Success)
                {
                    errCode = camerclient.Connect(QueryType.QueryRunning);
                    if (errCode == AppGuardErrorCode.Success)
                    {
                        Loger.WriteLine("App is running ", LogLevel.Debug);
                        OnStepChanged("ConnectedTunesGoiOSGuard", TaskStep.Unknow, TaskCompletedStatus.Completed);
                        break;
                    }
                }
                else if (errCode == AppGuardErrorCode.Error_IniyialPhotoNotNotDetermined)
                {
                    Loger.WriteLine("App need access photo, system tip ", LogLevel.Debug);
                    OnStepChanged("PhotoSysAccessDenied");
                }
                else if (errCode == AppGuardErrorCode.Warning_HasAccessPhotoWarning)
                {
                    Loger.WriteLine("App need access photo, user tip ", LogLevel.Debug);
                    OnStepChanged("PhotoAccessDenied");
                }
                else
                {
                    // For any other access code, a running query is tried directly. When that
                    // query returns one of the two access codes, the loop repeats with no step
                    // raised.
                    errCode = camerclient.Connect(QueryType.QueryRunning);
                    if (errCode != AppGuardErrorCode.Success && errCode != AppGuardErrorCode.Error_IniyialPhotoNotNotDetermined && errCode != AppGuardErrorCode.Warning_HasAccessPhotoWarning)
                    {
                        Loger.WriteLine("App is not running ", LogLevel.Debug);
                        OnStepChanged("NoStartTunesGoiOSGuard");
                    }
                    else if (errCode == AppGuardErrorCode.Success)
                    {
                        break;
                    }

                }

                // The short sleep between attempts keeps the loop from spinning against the
                // device.
                Sleep(100);

            } while (CanContinue);

            Loger.WriteLine("End App Run", LogLevel.Info);

            return errCode;
        }


        protected AppGuardErrorCode GuardAppReady()
        {
            AppInstallReady();

            // The install check runs first because it starts the file service and raises the
            // install steps before any connection is tried. The returned code is the last one from
            // ConnectGuardApp.
            return ConnectGuardApp();
        }



        public override void Cancel()
        {
            // After the base cancel, the file service is disposed and the app client closed.
            // Dispose also releases both.
            base.Cancel();

            if (fileSystem != null)
            {
                fileSystem.Dispose();
            }
            if (camerclient != null)
            {
                camerclient.Close();
            }
        }

        /// <summary>
        /// 开始检索相似图片
        /// </summary>
        /// <returns>ErrorCode</returns>
        public AppGuardErrorCode SearchSimilarPhotos()
        {
            Loger.WriteLine("Start search similar photos", LogLevel.Debug);

            AppGuardErrorCode errCode = AppGuardErrorCode.Props_ServerError;
            // With no client, as when ConnectGuardApp never ran, or with a failed reconnect, the
            // method returns Props_ServerError without sending anything.
            if (camerclient != null && camerclient.AutoConnect() == AppGuardErrorCode.Success)
            {
                NSDictionary resultPacket;


                // Sent with a timeout of 0. A denial code switches to polling for completion; any
                // other reply is parsed directly.
                errCode = camerclient.Request(SearchSimilarPhotosPacket(), "SimilarPhoto", out resultPacket, 0);
                if (errCode == AppGuardErrorCode.Error_SimilarSearchedDenined)
                {
                    Loger.WriteLine("Search similar photo denied", LogLevel.Debug);
                    OnStepChanged("SearchSimilarPhotoDenied", TaskStep.Unknow, 0.1, 0, errCode == AppGuardErrorCode.Success ? TaskCompletedStatus.Completed : TaskCompletedStatus.Error);
                    // The polled code replaces the request code, and the last polled reply
                    // replaces the packet that is parsed below.
                    errCode = GetSearchResult();
                    resultPacket = searchResultPacket;
                    if (errCode== AppGuardErrorCode.Success)
                    {
                        OnStepChanged("SearchSimilarPhotoDeniedSuccess", TaskStep.Unknow, 0, 0, TaskCompletedStatus.Completed);
                    }
                    else if (errCode == AppGuardErrorCode.Error_Unknown)
                    {
                        OnStepChanged("SearchSimilarPhotoDeniedFailed", TaskStep.Unknow, 0, 0, TaskCompletedStatus.Error);
                    }
                }
                // Any non-null packet is parsed, and a data array turns the code into Success
                // whatever the request returned.
                if (resultPacket != null)
                {
                    NSArray archieveArray = null;
                    try
                    {
                        archieveArray = resultPacket.TryGetArray("data", archieveArray);
                        if (archieveArray != null)
                        {
                            //使用二维数组
                            List<string>[] sdata = new List<string>[archieveArray.Count];
                            Trace.WriteLine("similarData count: " + archieveArray.Count.ToString());
                            // For example, data [[a, b], [c]] gives sdata[0] = {a, b} and sdata[1]
                            // = {c}, with each element stored through ToString.
                            int rowCount = 0;
                            //遍历数据并添加
                            foreach (NSArray row in archieveArray)
                            {
                                foreach (object data in row)
                                {
                                    // A row with no elements leaves its slot null, so readers of
                                    // Result can meet null entries.
                                    if (sdata[rowCount] == null)
                                    {
                                        sdata[rowCount] = new List<string>();
                                    }
                                    sdata[rowCount].Add(data.ToString());
                                }
                                rowCount++;
                            }
                            this.Result = sdata;
                            errCode = AppGuardErrorCode.Success;

                        }
                    }
                    catch (Exception ex)
                    {
                        // Reached when a row is not an NSArray or parsing fails otherwise. The
                        // code keeps its earlier value and Result is left unset.
                        Loger.WriteLine("Get similar data Excepion:", ex);
                    }
                }
            }
            // Closed on every path when a client exists.
            if (camerclient != null)
            {
                camerclient.Close();
            }
            Loger.WriteLine("End search similar photos", LogLevel.Debug);
            return errCode;
        }

        private AppGuardErrorCode GetSearchResult()
        {
            // Starts as Success, so with no client the method reports success without polling.
            AppGuardErrorCode errCode = AppGuardErrorCode.Success;
            if (camerclient != null)
            {
                do
                {
                    NSDictionary resultPacket;
                    // Polls with a 2000 timeout per request and a 1000 sleep between polls while
                    // the app still reports searching. Every reply overwrites searchResultPacket,
                    // so the field holds the final one.
                    errCode = camerclient.Request(SearchCompleteState(), "SimilarPhoto", out resultPacket, 2000);
                    searchResultPacket = resultPacket;
                    if (errCode != AppGuardErrorCode.Error_SimilarSearching)
                    {
                        break;
                    }
                    Loger.WriteLine("Searching", LogLevel.Info);
                    Sleep(1000);
                } while (CanContinue);
            }

            return errCode;
        }


        private NSDictionary SearchCompleteState()
        {
            // Asks the app for the completion state of the similar-photo search.
            return new NSDictionary
            {
                {"Request", "Complete"},
                {"State", "SimilarPhoto"}
            };
        }

        private NSDictionary SearchSimilarPhotosPacket()
        {
            NSDictionary packet = new NSDictionary();

            // Both bounds are sent as epoch values through ToEpoch1970.
            packet.Add("StartTime", param.StartDateTime.ToEpoch1970());
            // An unset end date, DateTime.MinValue, is sent as the current time, so the search
            // runs up to now.
            if (param.EndDateTime == DateTime.MinValue)
            {
                packet.Add("EndTime", DateTime.Now.ToEpoch1970());
            }
            else
            {
                packet.Add("EndTime", param.EndDateTime.ToEpoch1970());
            }
            packet.Add("Request", "SimilarPhoto");
            Loger.WriteLine("Complete SimilarPhoto packet", LogLevel.Warning);
            return packet;
        }

        /// <summary>
        /// Releases the app client and the file service before the base disposal, even if Cancel
        /// already released them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (camerclient != null)
            {
                camerclient.Dispose();
            }
            if (fileSystem != null)
            {
                fileSystem.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
