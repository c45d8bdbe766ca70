/*
 * Delivers photos to the device's camera roll through a companion app. Each file is first written
 * into the app's documents folder over the app's file service, and the app is then asked over its
 * own connection to insert it. GuardAppReady must run first. It waits until the app is found and
 * its file service started, reports whether the profile file is present, then loops until the app
 * accepts a connection. UploadCameraPhotos then filters the queued tasks, maps album membership
 * and uploads each photo in turn, advancing one step per photo. Both ready loops repeat while the
 * task can continue and re-raise their step notices, so the user can act on the device meanwhile.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;
using System.IO;


namespace ZALRELIN.Device.IOS.Photos
{
    internal class CameraAppProtocols : AsyncTask
    {
        const string TGGuardApp = "com.syromex.mobilegoforios";
        /// <summary>
        /// Folder inside the app's container that receives uploaded files; it ends in a slash
        /// because file names are appended to it directly.
        /// </summary>
        const string UploadCameraAppDir = "/Documents/PhotoSync/";
        /// <summary>
        /// Property list read by IsGuardAppProfiles; only its Profiles entry is looked at.
        /// </summary>
        const string GuardAppProfiles = "/Documents/PhotoSync/appProfiles.plist";
        AMDevice device;
        protected MediaCategoryType mediaCateType;
        protected AFCFileService fileSystem;

        /// <summary>
        /// Queued work of any kind; InitUploadPhotos keeps only the PhotoUploadTask entries that
        /// are not cancelled.
        /// </summary>
        protected ICollection<TransactionTask> tasks;
        /// <summary>
        /// Connection to the companion app, created lazily by ConnectGuardApp and null until then;
        /// while it is null, every UploadPhoto call fails.
        /// </summary>
        AppGuardService camerclient;
        List<PhotoUploadTask> uploadTasks;
        /// <summary>
        /// Number of photos to upload, set by UploadCameraPhotos and sent with each insert request
        /// as TotalCount; while it is zero, AddCameraPhoto returns null.
        /// </summary>
        int TotalUploadCount;
        PhotoManager photoManager;
        /// <summary>
        /// Maps a media id to the favorite folder that holds it as a photo album;
        /// UploadCameraPhotos fills it and AddCameraPhoto reads it to name the album.
        /// </summary>
        Dictionary<string, IFavoriteFolder> photoAlbumDict;

        public CameraAppProtocols(PhotoManager manager, AMDevice device, ICollection<TransactionTask> tasks, SyncCompletedHandler completed, object userState) :

            base(completed, userState)
        {
            this.photoManager = manager;
            this.device = device;
            // The file service is created here but not started; InitAppFile starts it once the
            // lookup confirms the app is installed.
            fileSystem = new HouseArrestService(device, TGGuardApp);
            this.tasks = tasks;
            this.TotalUploadCount = 0;
            this.photoAlbumDict = new Dictionary<string, IFavoriteFolder>();
        }

        /// <summary>
        /// Rebuilds uploadTasks from tasks on each call, skipping other task kinds and cancelled
        /// uploads.
        /// </summary>
        void InitUploadPhotos()
        {
            uploadTasks = new List<PhotoUploadTask>();

            foreach (TransactionTask task in tasks)
            {
                PhotoUploadTask item = task as PhotoUploadTask;
                if (item == null || item.IsCancelled)
                    continue;

                IFileSystemInfo fileInfo = item.Source as IFileSystemInfo;

                uploadTasks.Add(item);

                // Runs for every kept task, including those whose source is not a file system
                // entry.
                item.FixImageExif();

                // Only a source backed by a file system entry supplies times: missing added and
                // modified times come from its creation and last write times, and times already
                // set on the photo are kept.
                if (fileInfo != null)
                {
                    if (!item.Photo.hasAddedTime)
                        item.Photo.AddedTime = fileInfo.CreationTime;

                    if (!item.Photo.hasModifiedTime)
                        item.Photo.ModifiedTime = fileInfo.LastWriteTime;
                }
            }
        }

        /// <summary>
        /// Returns true only when the device lookup lists the app and its file service starts; a
        /// ServiceStartException is logged and yields false, and other exceptions reach the caller.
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
                        // The lookup reply holds an entry under LookupResult/<bundle id>; a null
                        // entry means the app is not installed, and the service is then left
                        // unstarted.
                        object np = lookupTask.AppInfo.TryGetDict(string.Format("LookupResult/{0}", TGGuardApp), null);

                        if (np != null)
                        {
                            // Recreated if the field is null, so this method does not depend on
                            // the instance made in the constructor.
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
        /// Gives false when there is no service, it is not started, or the profile file is missing;
        /// otherwise the result comes from the plist's Profiles entry.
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
                        using (Stream stream = this.fileSystem.OpenRead(GuardAppProfiles))
                        {
                            NSDictionary dict = NSDictionary.FromStream(stream, NSPropertyListFormat.XML);

                            result = dict.TryGetValue("Profiles", true);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Retries InitAppFile while the task can continue, raising the not-installed step on each
        /// failed try so the user can install the app, then reports the profile state.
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
                // Once any attempt fails, this stays true, so the profile check below runs only if
                // the first attempt succeeds; for example, fail then succeed leaves bInstalled
                // true and isExcep true, and no profile step is raised.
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
        /// Returns the last code seen: Successed once connected, otherwise whatever the final pass
        /// produced when CanContinue turned false.
        /// </summary>
        AppGuardErrorCode ConnectGuardApp()
        {
            ZALRELIN.Common.Loger.WriteLine("Start App Run ", ZALRELIN.Common.LogLevel.Debug);
            AppGuardErrorCode result = AppGuardErrorCode.Unknow;
            // Loops until the app accepts a connection, asked once photo access is granted or the
            // access query gives a code other than the two denials, or the task can no longer
            // continue; denial steps are re-raised on every pass.
            do
            {
                // The client is kept across passes and later used by the upload loop and released
                // by Dispose.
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
                    // For any code other than success and the two denials, a direct connect is
                    // tried; if that also fails without a denial, the not-started step is raised
                    // and the loop retries.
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
            } while (this.CanContinue);

            ZALRELIN.Common.Loger.WriteLine("End App Run", ZALRELIN.Common.LogLevel.Normal);

            return result;
        }

        /// <summary>
        /// Install check first, then connection; the connect attempt runs even when the app was not
        /// found.
        /// </summary>
        protected AppGuardErrorCode GuardAppReady()
        {
            this.AppInstallReady();

            return this.ConnectGuardApp();
        }

        /// <summary>
        /// Copies the photo into the app's folder, then asks the app to insert it, and returns true
        /// only when the insert request returns Successed. A failed copy or a missing client
        /// completes the photo as failed without sending any request, and the result stays Unknow.
        /// </summary>
        bool UploadPhoto(PhotoUploadTask photo)
        {
            AppGuardErrorCode result = AppGuardErrorCode.Unknow;
            // For example, a FileName of IMG_0001.JPG gives /Documents/PhotoSync/IMG_0001.JPG.
            string destFile = string.Concat(UploadCameraAppDir, photo.Photo.FileName);
            bool ret = base.ExecuteTask(fileSystem.PutFile(destFile, photo.Source));
            if (camerclient != null && ret)
            {
                NSDictionary request;
                do
                {
                    request = null;
                    // The position sent is StepIndex + 1, a 1-based index, so before any IncStep
                    // the first photo goes out as 1 of TotalCount.
                    result = camerclient.Request(AddCameraPhoto(photo.Photo, this.StepIndex + 1), "Insert_track", out request);

                    // On a denial a step is raised and the same request is retried until the task
                    // is cancelled, giving the user time to grant access.
                    if (result == AppGuardErrorCode.PhotoDenied)
                    {
                        base.OnStepChanged("PhotoAccessDenied", TaskStep.Normal, TaskCompletedStatus.Failed);
                    }
                    else if (result == AppGuardErrorCode.SystemPhotoDenied)
                    {
                        base.OnStepChanged("PhotoSysAccessDenied", TaskStep.Normal, TaskCompletedStatus.Failed);
                    }
                    else
                    {
                        if (result == AppGuardErrorCode.Successed)
                        {
                            // The app has put it in the camera roll (under an id of its own), so
                            // it is no longer to be added: the next load lists it from the device.
                            photo.Photo.ResetNewAdded();
                            photo.FireCompleted(true);
                            break;
                        }
                        else
                        {
                            // Any other code removes the copied file from the app folder, so it is
                            // not left behind, and ends this photo as failed.
                            fileSystem.DeleteFile(destFile);
                            photo.FireCompleted(false);
                            ZALRELIN.Common.Loger.WriteLine(string.Format("Add photo {0} failed", photo.Photo.FileName));
                            break;
                        }
                    }
                } while (!this.IsCancelled);
            }
            else
            {
                photo.FireCompleted(false);
                ZALRELIN.Common.Loger.WriteLine("Update CameraPhoto file failed");
            }

            return result == AppGuardErrorCode.Successed;
        }

        /// <summary>
        /// Needs GuardAppReady first: without a client, the per-photo connect check is skipped and
        /// each UploadPhoto fails. Always returns true; each photo's outcome goes through its own
        /// task's completion.
        /// </summary>
        protected bool UploadCameraPhotos()
        {
            ZALRELIN.Common.Loger.WriteLine("Start upload camera photos", ZALRELIN.Common.LogLevel.Debug);

            this.InitUploadPhotos();

            TotalUploadCount = uploadTasks.Count;

            // One step per photo, advanced by IncStep after each attempt whatever its outcome.
            base.StepCount = TotalUploadCount;

            // If a media id appears in several album folders, the folder visited last wins.
            foreach (IFavoriteFolder f in this.photoManager.Favorites)
            {
                foreach (FavoriteItem fItem in f.Items)
                {
                    if (fItem.Folder != null && (fItem.Folder as IBaseFolder).Category == ZALRELIN.Device.MediaFolderCategory.PhotoAlbum)
                    {
                        photoAlbumDict[fItem.MediaId] = f;
                    }
                }
            }

            // Created once before the loop so every copy goes into an existing folder.
            if (!fileSystem.DirectoryExists(UploadCameraAppDir))
            {
                fileSystem.CreateDirectory(UploadCameraAppDir);
            }

            foreach (PhotoUploadTask task in this.uploadTasks)
            {
                if (camerclient != null)
                {
                    // Checks the connection before each photo; a failure ends the whole task as
                    // disconnected and breaks out, leaving the remaining photos uncompleted.
                    AppGuardErrorCode erCode = camerclient.AutoConnect();
                    if (erCode != AppGuardErrorCode.Successed)
                    {
                        base.FireCompleted(false);
                        base.ErrorCode = DeviceError.DisConnected;
                        ZALRELIN.Common.Loger.WriteLine("DisConnected to Guard", ZALRELIN.Common.LogLevel.Error);
                        break;
                    }
                }

                // The return value is not used; per-photo success is reported through the task's
                // own completion.
                UploadPhoto(task);

                base.IncStep();

                // Cancellation is checked after each photo, once its step has been counted.
                if (base.IsCancelled)
                {
                    camerclient.Stop();
                    break;
                }
            }
            // Closed after the loop, whichever way the loop ended.
            if (camerclient != null)
            {
                camerclient.Close();
            }

            ZALRELIN.Common.Loger.WriteLine("End upload camera photos", ZALRELIN.Common.LogLevel.Debug);

            return true;
        }

        /// <summary>
        /// Builds the insert request for one photo, or returns null when no uploads are counted or
        /// the photo is null.
        /// </summary>
        NSDictionary AddCameraPhoto(Photo item, int pos)
        {
            if (TotalUploadCount > 0 && item != null)
            {
                NSDictionary track = new NSDictionary();
                track.Add("FileName", item.FileName);
                track.Add("CreateTime", item.AddedTime);
                IFavoriteFolder subFolder;
                // Album is added only when the photo's id matches a media id in photoAlbumDict.
                if (photoAlbumDict.TryGetValue(item.Id, out subFolder))
                {
                    track.Add("Album", subFolder.Title);
                }
                track.Add("Index", pos);
                track.Add("TotalCount", TotalUploadCount);
                track.Add("Request", "Insert_track");

                return track;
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
