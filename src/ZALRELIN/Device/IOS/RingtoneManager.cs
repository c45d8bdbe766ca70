/*
 * Manages the ringtone list of an iOS device on top of MediaManageBase, reading ringtones from the
 * device and writing local changes back through the base transaction. Load tasks are registered
 * with the device's MediaSyncScheduler. A load may first load the sound settings. It keeps aside
 * ringtones flagged as app or common ringtones and rebuilds the list from the device's user
 * ringtones, taking call, mail, SMS and voicemail roles from the sound settings. It then puts the
 * kept ringtones back. Saving and clearing both open a transaction, queue one save task per
 * changed ringtone and commit. The class also reports the file types and encoding settings used
 * for ringtones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRELIN.Device.IOS.Medias;
using ZALRELIN.Common;
using ZALRELIN.Conversion;

namespace ZALRELIN.Device.IOS
{
    class RingtoneManager : MediaManageBase, IRingtoneManager
    {
        RingtoneList ringtoneList;
        static readonly string[] supportFileExtensions = { "m4r", "m4a", "mp3", "m4b", "aac" };

        /// <summary>
        /// Per instance, so each manager reads the value set by its own LoadWorker.
        /// </summary>
        private MobileSyncSupports syncSupports = MobileSyncSupports.Unidirectional | MobileSyncSupports.Bidirectional;

        public RingtoneManager(IOSDevice device)
            : base(device)
        {
            ringtoneList = new RingtoneList(this);
        }

        #region IMobileManager members
        public override void MarkDirted()
        {
            base.MarkDirted();
        }
        #endregion

        #region IMobileReadSync members
        /// <summary>
        /// Both Load overloads mark the state Waitting before starting, so a caller that reads
        /// syncState right afterward sees the load as pending.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            AsyncTask task = GetLoadTask(MobileResLoadWay.Default, callback, userState);
            syncState = SyncState.Waitting;
            task.Start();
            return task;
        }

        public IAsyncTask Load(MobileResLoadWay loadWay, SyncCompletedHandler callback, object userState)
        {
            AsyncTask task = GetLoadTask(loadWay, callback, userState);
            syncState = SyncState.Waitting;
            task.Start();
            return task;
        }

        private AsyncTask GetLoadTask(MobileResLoadWay loadWay, SyncCompletedHandler callback, object userState)
        {
            // The task is registered with the device's MediaSyncScheduler as soon as it is built,
            // so ClearAll's load task is registered there too.
            AsyncTask task = AsyncTask.NewTask<MobileResLoadWay>(string.Empty, LoadWorker, loadWay, callback, userState);

            device.MediaSyncScheduler.Add(task);
            return task;
        }

        /// <summary>
        /// Synchronized locks on this instance for the whole call, so two loads on the same manager
        /// never overlap and syncSupports is changed by one worker at a time.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private bool LoadWorker(AsyncTask task, MobileResLoadWay loadWay)
        {
            // Bidirectional sync is dropped when the device lacks air traffic support and restored
            // when it has it, so a manager that lost it on one load can regain it on the next.
            // Unidirectional is never touched.
            if (!device.BaseDevice.Info.SupportAirTraffic)
            {
                syncSupports &= ~MobileSyncSupports.Bidirectional;
            }
            else
            {
                syncSupports |= MobileSyncSupports.Bidirectional;
            }

            syncState = SyncState.Waitting;

            // Progress is split into five steps. The IncStep calls below advance it after the
            // settings, the snapshot, the device read and the rebuild.
            task.StepCount = 5;

            // Sound settings load only in backup mode or when BackupSetting is requested.
            // Otherwise the roles below use whatever SoundSetting already holds.
            if (device.BackupManager.InBackupMode || ((loadWay & MobileResLoadWay.BackupSetting) == MobileResLoadWay.BackupSetting))
            {
                task.ExecuteTask(device.Settings.SoundSetting.GetLoadTask(null, null), 0.9);
            }

            task.IncStep();

            //有一部分铃声（应用内购买的铃声）不能够删除，在加载之前要保留这些铃声，然后在重新添加到列表中
            Dictionary<long, Ringtone> appRingtoneDic = new Dictionary<long, Ringtone>();
            Dictionary<long, Ringtone> commonRingtoneDic = new Dictionary<long, Ringtone>();
            lock (ringtoneList.SyncRoot)
            {
                // Ids must be unique within each flag group, because Dictionary.Add throws
                // ArgumentException on a repeated key. A ringtone with both flags goes into both
                // dictionaries.
                for (int i = ringtoneList.Count - 1; i >= 0; i--)
                {
                    var ringtone = ringtoneList[i] as Ringtone;
                    if ((ringtone.Attributes & MediaAttributes.AppRingtone) == MediaAttributes.AppRingtone)
                    {
                        appRingtoneDic.Add(ringtone.Id, ringtone);
                    }
                    if ((ringtone.Attributes & MediaAttributes.CommdondRingtone) == MediaAttributes.CommdondRingtone)
                    {
                        commonRingtoneDic.Add(ringtone.Id, ringtone);
                    }

                }
                this.ringtoneList.ListClear();
            }

            task.IncStep();

            // The read runs under BeginRead and the Ringtones resource lock. The finally block
            // releases both in reverse order, even when reading throws.
            BeginRead();
            device.BaseDevice.BeginLockRes(IOS.Protocols.AMDeviceResKey.Ringtones);
            try
            {
                var ringtones = new Ringtones(device.BaseDevice).GetAllUserRingtones();
                task.IncStep();

                lock (this.ringtoneList.SyncRoot)
                {
                    SoundSettingManager soundSetting = device.Settings.SoundSetting;
                    foreach (var it in ringtones)
                    {
                        if (it.MediaType == MediaType.Ringtone || it.Category == MediaCategoryType.Ringtone)
                        {
                            // A device entry whose Id matches a kept ringtone is skipped, so the
                            // kept object, with its local state, is the one that ends up in the
                            // list.
                            if (commonRingtoneDic.ContainsKey(it.Id) || appRingtoneDic.ContainsKey(it.Id)) continue;
                            Ringtone item = new Ringtone(this, it);
                            RingtoneType type = RingtoneType.None;
                            string uid = it.UID;
                            // Roles combine as flags. A UID listed in both CallRingtone and
                            // SmsRingtone gives Call | SMS, while a missing UID or null settings
                            // give None.
                            if (soundSetting != null && !string.IsNullOrEmpty(uid))
                            {
                                if (soundSetting.CallRingtone.Contains(uid))
                                {
                                    type |= RingtoneType.Call;
                                }
                                if (soundSetting.NewmailRingtone.Contains(uid))
                                {
                                    type |= RingtoneType.NewMail;
                                }
                                if (soundSetting.SmsRingtone.Contains(uid))
                                {
                                    type |= RingtoneType.SMS;
                                }
                                if (soundSetting.VoicemailRingtone.Contains(uid))
                                {
                                    type |= RingtoneType.Voice;
                                }
                            }
                            item.Type = type;
                            this.ringtoneList.ListAdd(item);
                            item.AcceptChanges();
                        }
                    }
                    task.IncStep();
                    foreach (var i in appRingtoneDic)
                    {
                        // Kept ringtones still in the New state are dropped, not re-added.
                        if (i.Value.ItemState != DataItemState.New)
                            this.ringtoneList.ListAdd(i.Value);
                    }
                    foreach (var i in commonRingtoneDic)
                    {
                        if (i.Value.ItemState != DataItemState.New)
                            this.ringtoneList.ListAdd(i.Value);
                    }

                    syncState = SyncState.Synced;
                }

                // The version is bumped after the list lock is released but while the resource
                // lock is still held.
                this.ringtoneList.IncVersion();
            }
            finally
            {
                device.BaseDevice.EndLockRes(IOS.Protocols.AMDeviceResKey.Ringtones);
                EndRead();
            }
            // Returns true once the rebuild above has set Synced. An exception instead propagates
            // after the finally block.
            return syncState == SyncState.Synced;
        }
        #endregion

        #region IMobileWriteSync members
        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return Save(callback, null, userState);
        }

        /// <summary>
        /// Unlike the reminder list, this builds and commits at once, so the returned task is the
        /// transaction's commit.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            return GetSaveTask(allCompleted, itemCompleted, userState);
        }

        public IAsyncTask GetSaveTask(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            // Each ringtone reported by GetChanges gets its own save task before Commit runs them
            // as a whole.
            BeginTransaction();
            foreach (Ringtone ringtone in ringtoneList.GetChanges())
            {
                transaction.AddTask(ringtone.GetSaveTask(itemCompleted, userState));
            }

            return Commit(allCompleted, userState);
        }
        #endregion

        #region IMobileResManager members
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            var clearAllTask = new MultiAsyncTask(completed, userState);
            clearAllTask.Add(this.GetLoadTask(MobileResLoadWay.Default, null, null));
            // The load step runs first so the clear works on a fresh list. LoadForClear then turns
            // the cleared list into save tasks.
            clearAllTask.Add(new AsyncTask(LoadForClear, null));
            clearAllTask.Start();
            return clearAllTask;
        }

        private bool LoadForClear(AsyncTask task, object userState)
        {
            // The list is cleared before the transaction begins, and the save tasks queued below
            // come from GetChanges on the cleared list. WaitTaskDone blocks until the commit ends.
            this.ringtoneList.Clear();
            BeginTransaction();
            foreach (var i in ringtoneList.GetChanges())
            {
                transaction.AddTask(i.GetSaveTask(null, null));
            }
            return task.WaitTaskDone(Commit(OnClearAll, null));
        }

        private void OnClearAll(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Succeeded)
            {
                this.ringtoneList.AcceptChanges();
                this.syncState = SyncState.Synced;
            }
            else
            {
                this.syncState = SyncState.Unknown;
            }
            // The version is bumped whether or not the clear succeeded, unlike the reminder
            // manager, which bumps it only on success.
            ringtoneList.IncVersion();
        }
        #endregion

        #region IMobilePrepareSaveSync Members

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                // Restore needs no preparation and gets a dummy task that has already succeeded.
                // Import loads only when the list is not yet synced.
                case PurposeOfPrepareSave.Restore:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.Import:
                    {
                        if (syncState == SyncState.Synced)
                            return new DummyAsyncTask(true, completed, userState);
                        return Load(completed, userState);

                    }
                case PurposeOfPrepareSave.Clear:
                    {
                        return ClearAll(completed, userState);
                    }
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        /// <summary>
        /// No purpose needs a save check here, so null is always returned.
        /// </summary>
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        #endregion

        #region IMobileListSync Members
        public int SyncVersion
        {
            get { return ringtoneList.SyncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return syncSupports; }

        }
        #endregion

        #region IRingtoneManager members
        public override PlayableMedia FindMedia(long mediaId)
        {
            return this.ringtoneList.Find(mediaId);
        }

        public RingtoneList Ringtones
        {
            get { return this.ringtoneList; }
        }
        #endregion

        #region IMediaManageBase members

        /// <summary>
        /// Twenty items per batch, against -1 returned by the reminder manager.
        /// </summary>
        public override int BatchCount
        {
            get { return 20; }
        }
        #endregion


        #region IRingtoneManager Members

        ZALRELIN.Device.IRingtoneList IRingtoneManager.Ringtones
        {
            get { return this.ringtoneList; }
        }

        #endregion

        #region IMediaCapacitability Members

        /// <summary>
        /// Returns the same static array on every call without copying it.
        /// </summary>
        public string[] SupportFileExtensions
        {
            get
            {
                return supportFileExtensions;
            }
        }

        #endregion

        #region IMediaCapacitability Members

        /// <summary>
        /// Builds a new parameter object on each read: AAC audio at 44100 Hz, two channels and
        /// 128000 bit/s, written with the m4r extension and capped at 40 seconds.
        /// </summary>
        public IEncodeParams EncodeParams
        {
            get
            {
                return new EPEncodeParams
                {
                    FileFourCC = Syromex.Multimedia.MediaUtils.MakeFourCC("M4A "),
                    SampleRate = 44100,
                    Channel = 2,
                    AudioBitrate = 128 * 1000,
                    AudioEncoder = Syromex.Multimedia.MediaUtils.MakeFourCC("AAC "),
                    FormatExt = "m4r",
                    MaxDuration = TimeSpan.FromSeconds(40)
                };
            }
        }

        #endregion

        #region IMobileResLoadWay Members

        public override MobileResLoadWays LoadWays
        {
            get
            {
                return base.LoadWays;
            }
        }

        #endregion
    }
}
