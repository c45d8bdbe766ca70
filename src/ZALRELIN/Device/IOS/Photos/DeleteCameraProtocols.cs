/*
 * Deletes photos from the device's camera roll by asking the companion app to do it. GuardAppReady
 * first waits for the app to be found, its file service to start and its connection to be
 * accepted. DeleteCameraPhotos then sends one request that lists every queued photo by file name
 * and uid. If the app answers that the category is denied, a step is raised for the user and the
 * app is polled about once per pause until it stops reporting Ready. Cancel also releases the file
 * service and closes the connection.
 */
using System.Collections.Generic;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Photos
{
    internal class DeleteCameraProtocols : AsyncTask
    {
        const string TGGuardApp = "com.syromex.mobilegoforios";
        const string GuardAppProfiles = "/Documents/PhotoSync/appProfiles.plist";

        AMDevice device;
        protected ICollection<DeleteCameraPhotoTask> tasks;
        /// <summary>
        /// Created only by ConnectGuardApp; while it is null, DeleteCameraPhotos sends nothing and
        /// returns Unknow.
        /// </summary>
        AppGuardService camerclient;
        /// <summary>
        /// Count of queued deletions, set by DeleteCameraPhotos; zero makes
        /// DeleteCameraPhotosPacket return null.
        /// </summary>
        int TotalDeletedCount;
        /// <summary>
        /// Not created in the constructor; InitAppFile creates and starts it once the app is found.
        /// </summary>
        AFCFileService fileSystem;

        public DeleteCameraProtocols(AMDevice device, ICollection<DeleteCameraPhotoTask> tasks, SyncCompletedHandler completed, object userState) :

            base(completed, userState)
        {
            this.device = device;
            this.tasks = tasks;
            this.TotalDeletedCount = 0;
        }

        #region TGGuard_App

        /// <summary>
        /// Returns true only when the lookup lists the app and the file service starts; a
        /// ServiceStartException is logged and yields false.
        /// </summary>
        bool InitAppFile()
        {
            bool bInited = false;
            try
            {
                using (LookupAppTask lookupTask = new LookupAppTask(this.device, TGGuardApp, null, null))
                {
                    if (base.ExecuteTask(lookupTask))
                    {
                        // A null LookupResult entry for the bundle id means the app is not on the
                        // device.
                        object np = lookupTask.AppInfo.TryGetDict(string.Format("LookupResult/{0}", TGGuardApp), null);

                        if (np != null)
                        {
                            if (fileSystem == null)
                            {
                                fileSystem = new HouseArrestService(device, TGGuardApp);
                            }
                            bInited = fileSystem.Start();
                        }
                    }
                }
            }
            catch (ServiceStartException ex)
            {
                ZALRELIN.Common.Loger.WriteLine("InitAppFile TG Guard failed:", ex);
            }

            return bInited;
        }

        /// <summary>
        /// Gives false unless the service is started and the profile file exists; otherwise the
        /// result comes from the plist's Profiles entry.
        /// </summary>
        bool IsGuardAppProfiles()
        {
            bool result = false;

            if (fileSystem != null)
            {
                if (fileSystem.Started)
                {
                    if (fileSystem.FileExists(GuardAppProfiles))
                    {
                        using (System.IO.Stream stream = this.fileSystem.OpenRead(GuardAppProfiles))
                        {
                            NSDictionary dict = NSDictionary.FromStream(stream, NSPropertyListFormat.XML);

                            result = dict.TryGetValue("Profiles", false);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Retries the install check while the task can continue, raising the not-installed step
        /// after each failure, then reports the profile state.
        /// </summary>
        void AppInstallReady()
        {
            bool bInstalled = true;
            bool isExcep = false;
            ZALRELIN.Common.Loger.WriteLine("Begin App Ready", ZALRELIN.Common.LogLevel.Debug);

            do
            {
                bInstalled = InitAppFile();

                if (bInstalled)
                {
                    ZALRELIN.Common.Loger.WriteLine("TG App Guard is Installed!", ZALRELIN.Common.LogLevel.Debug);

                    base.OnStepChanged("InstalledTunesGoiOSGuard", TaskStep.Normal, TaskCompletedStatus.Failed);
                    break; //while
                }
                // Set on any failed attempt, so the profile check runs only if the first attempt
                // succeeds.
                isExcep = true;
                ZALRELIN.Common.Loger.WriteLine("TG App Guard is not Installed!", ZALRELIN.Common.LogLevel.Debug);

                base.OnStepChanged("NoInstallTunesGoiOSGuard", TaskStep.Normal, TaskCompletedStatus.Failed);
            } while (this.CanContinue);

            if (bInstalled && !isExcep)
            {
                if (this.IsGuardAppProfiles())
                {
                    ZALRELIN.Common.Loger.WriteLine("TG App Guard Profiles Installed!", ZALRELIN.Common.LogLevel.Debug);

                    base.OnStepChanged("InstalledAppProfiles", TaskStep.Normal, TaskCompletedStatus.Successed);
                }
                else
                {
                    ZALRELIN.Common.Loger.WriteLine("TG App Guard Profiles not Installed!", ZALRELIN.Common.LogLevel.Debug);

                    base.OnStepChanged("NoInstalledAppProfiles", TaskStep.Normal, TaskCompletedStatus.Failed);
                }
            }

            ZALRELIN.Common.Loger.WriteLine("End App Ready", ZALRELIN.Common.LogLevel.Debug);
        }

        /// <summary>
        /// Loops until the app accepts a connection or the task can no longer continue, raising
        /// denial or not-started steps on each pass; returns the last code seen.
        /// </summary>
        AppGuardErrorCode ConnectGuardApp()
        {
            ZALRELIN.Common.Loger.WriteLine("Start App Run ", ZALRELIN.Common.LogLevel.Debug);
            AppGuardErrorCode result = AppGuardErrorCode.Unknow;
            do
            {
                if (camerclient == null)
                {
                    camerclient = new AppGuardService(device.Id);
                }

                result = camerclient.QueryAccessPhoto();
                if (result == AppGuardErrorCode.Successed)
                {
                    result = camerclient.Connect(QueryType.Normal);
                    if (result == AppGuardErrorCode.Successed)
                    {
                        ZALRELIN.Common.Loger.WriteLine("App is running ", ZALRELIN.Common.LogLevel.Debug);
                        base.OnStepChanged("ConnectedTunesGoiOSGuard", TaskStep.Normal, TaskCompletedStatus.Successed);
                        break;
                    }
                }
                else if (result == AppGuardErrorCode.SystemPhotoDenied)
                {
                    ZALRELIN.Common.Loger.WriteLine("App need access photo, system tip ", ZALRELIN.Common.LogLevel.Debug);
                    base.OnStepChanged("PhotoSysAccessDenied", TaskStep.Normal, TaskCompletedStatus.Failed);
                }
                else if (result == AppGuardErrorCode.PhotoDenied)
                {
                    ZALRELIN.Common.Loger.WriteLine("App need access photo, user tip ", ZALRELIN.Common.LogLevel.Debug);
                    base.OnStepChanged("PhotoAccessDenied", TaskStep.Normal, TaskCompletedStatus.Failed);
                }
                else
                {
                    result = camerclient.Connect(QueryType.Normal);
                    if (result != AppGuardErrorCode.Successed && result != AppGuardErrorCode.SystemPhotoDenied && result != AppGuardErrorCode.PhotoDenied)
                    {
                        ZALRELIN.Common.Loger.WriteLine("App is not running ", ZALRELIN.Common.LogLevel.Debug);
                        base.OnStepChanged("NoStartTunesGoiOSGuard", TaskStep.Normal, TaskCompletedStatus.Failed);
                    }
                    else if (result == AppGuardErrorCode.Successed)
                    {
                        break;
                    }
                }
                // Pauses 100 between passes, so the app is not queried without a break while the
                // user acts on the device.
                Sleep(100);
            } while (this.CanContinue);

            ZALRELIN.Common.Loger.WriteLine("End App Run", ZALRELIN.Common.LogLevel.Normal);

            return result;
        }

        /// <summary>
        /// Install check first, then connect; the connect runs even if the app was not found.
        /// </summary>
        protected AppGuardErrorCode GuardAppReady()
        {
            this.AppInstallReady();

            return this.ConnectGuardApp();
        }

        #endregion TGGuard_App

        /// <summary>
        /// Besides base cancellation, disposes the file service and closes the app connection.
        /// </summary>
        public override void Cancel()
        {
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
        /// Returns Unknow when there are no tasks, no client, or the connection check fails.
        /// Otherwise it returns the delete request's code, or the polled completion code when the
        /// app first answers CategroyDenied.
        /// </summary>
        public AppGuardErrorCode DeleteCameraPhotos()
        {
            ZALRELIN.Common.Loger.WriteLine("Start delete camera photos", ZALRELIN.Common.LogLevel.Debug);
            AppGuardErrorCode result = AppGuardErrorCode.Unknow;

            if (tasks != null)
            {
                TotalDeletedCount = tasks.Count;

                if (camerclient != null)
                {
                    if (camerclient.AutoConnect() == AppGuardErrorCode.Successed)
                    {
                        NSDictionary packet = DeleteCameraPhotosPacket();
                        NSDictionary ret = null;

                        // A single request carries all the photos, with 60 * 1000 = 60000 passed
                        // as its wait.
                        result = camerclient.Request(packet, "delete_track", out ret, 60 * 1000);
                        if (result == AppGuardErrorCode.CategroyDenied)
                        {
                            ZALRELIN.Common.Loger.WriteLine("Delete camera denied", ZALRELIN.Common.LogLevel.Debug);

                            // Here result is CategroyDenied, so the status argument evaluates to
                            // Failed.
                            base.OnStepChanged("PhotoDeleteDenied", TaskStep.Normal, 0.1, 0, result == AppGuardErrorCode.Successed ? TaskCompletedStatus.Successed : TaskCompletedStatus.Failed);

                            // Polls the app until it leaves Ready; Successed and Fail each raise
                            // their own step, and any other code is returned without a step.
                            result = GetDeleteResult();
                            if (result == AppGuardErrorCode.Successed)
                            {
                                base.OnStepChanged("PhotoDeleteDeniedSuccess", TaskStep.Normal, 0, 0, TaskCompletedStatus.Successed);
                            }
                            else if (result == AppGuardErrorCode.Fail)
                            {
                                base.OnStepChanged("PhotoDeleteDeniedFailed", TaskStep.Normal, 0, 0, TaskCompletedStatus.Failed);
                            }
                        }
                    }
                }
            }
            // Closed on every path, including when no request was sent.
            if (camerclient != null)
            {
                camerclient.Close();
            }

            ZALRELIN.Common.Loger.WriteLine("End delete camera photos", ZALRELIN.Common.LogLevel.Debug);
            return result;
        }

        /// <summary>
        /// Sends the completion query and sleeps 1000 while the reply is Ready, then returns the
        /// first other code, or Ready if CanContinue turns false first. Without a client it returns
        /// Successed.
        /// </summary>
        AppGuardErrorCode GetDeleteResult()
        {
            AppGuardErrorCode result = AppGuardErrorCode.Successed;
            if (camerclient != null)
            {
                do
                {
                    NSDictionary completeDict = null;
                    result = camerclient.Request(DeleteCompleteState(), "delete_track", out completeDict);
                    if (result == AppGuardErrorCode.Ready)
                    {
                        ZALRELIN.Common.Loger.WriteLine("Deleting", ZALRELIN.Common.LogLevel.Normal);
                        Sleep(1000);
                    }
                    else
                        break;
                } while (this.CanContinue);
            }
            return result;
        }

        /// <summary>
        /// Completion query naming the delete_track state; it is built fresh for each poll.
        /// </summary>
        NSDictionary DeleteCompleteState()
        {
            NSDictionary complete = new NSDictionary();
            complete.Add("Request", "Complete");
            complete.Add("State", "delete_track");
            return complete;
        }

        /// <summary>
        /// The payload's Items array holds one dictionary per task with FileName and uid, so two
        /// tasks give two entries. Returns null when tasks is null or TotalDeletedCount is 0, so
        /// the count must be set first.
        /// </summary>
        NSDictionary DeleteCameraPhotosPacket()
        {
            if (tasks != null && TotalDeletedCount > 0)
            {
                NSDictionary deletInfo = new NSDictionary();
                NSArray items = new NSArray();
                deletInfo.Add("Items", items);
                deletInfo.Add("Request", "delete_track");
                foreach (DeleteCameraPhotoTask item in this.tasks)
                {
                    NSDictionary photoDict = new NSDictionary();
                    photoDict.Add("FileName", item.Photo.FileName);
                    photoDict.Add("uid", item.Photo.UID);
                    items.Add(photoDict);
                }
                ZALRELIN.Common.Loger.WriteLine("Complete DeletePhoto packet", ZALRELIN.Common.LogLevel.Verbose);
                return deletInfo;
            }
            return null;
        }

        /// <summary>
        /// Releases the app client and the file service before base disposal.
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
