/*
 * Holds one iOS device's ringtone and sound preferences, which are parsed into a RingtonePrefs
 * from the file that RingtonePrefsDBLoadTask locates. The ten ringtone properties and four
 * switches pass through to that parsed object; until a load has parsed it, getters return empty
 * strings or true and setters do nothing. Load runs LoadWorker, which parses the file and then
 * tags each ringtone in the device's RingtoneManager with a RingtoneType flag for every preference
 * that names its UID. Save runs SaveWorker, which loads first if no path is known yet, writes each
 * flagged ringtone back into the matching preferences, and writes the file only when the
 * preferences report a change.
 */
using System;
using ZALRELIN.Device.Base;
using ZALRELIN.Device;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
    internal class SoundSettingManager : ISoundSetting
    {
        /// <summary>
        /// Owning device; its RingtoneManager.Ringtones list is read and retagged by LoadWorker and
        /// read by SaveWorker.
        /// </summary>
        private IOSDevice device;
        /// <summary>
        /// Null until a load or save parses the preferences file, and null again after a load whose
        /// parse fails; every property below tests it before use.
        /// </summary>
        private RingtonePrefs ringtonePrefs;
        /// <summary>
        /// Path taken from RingtonePrefsDBLoadTask.DBPath on every load, even a failed one;
        /// SaveWorker runs a load first only while this is null or empty.
        /// </summary>
        private string springboardPath;

        /// <summary>
        /// Set to Synchronized by a successful load, to Unknown by a failed one, and to Dirted by
        /// MarkDirted; saving leaves it unchanged.
        /// </summary>
        private SyncState syncState;
        /// <summary>
        /// Increased by one on each successful load and never on a failure, so two readings that
        /// differ show that a reload happened between them.
        /// </summary>
        private int syncVersion;

        public SoundSettingManager(IOSDevice device)
        {
            this.device = device;
        }

        #region Properties

        /// <summary>
        /// Get owner device
        /// </summary>
        public IOSDevice Device
        {
            get { return device; }
        }


        /// <summary>
        /// Get or set sync state
        /// </summary>
        public SyncState SyncState
        {
            get { return this.syncState; }
            set { this.syncState = value; }
        }

        /// <summary>
        /// Get sync version
        /// </summary>
        public int SyncVersion
        {
            get { return this.syncVersion; }
        }

        /// <summary>
        /// get device sync supports
        /// </summary>
        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read | MobileSyncSupports.Write; }
        }

        /// <summary>
        /// get device sync methods
        /// </summary>
        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Sync; }
        }

        /// <summary>
        /// Get Resource load way
        /// </summary>
        public MobileResLoadWays LoadWays
        {
            get { return MobileResLoadWays.File; }
        }

        #endregion

        #region Ringtone Properties

        /// <summary>
        /// Get or set New message Ringtone
        /// </summary>
        public string NewmailRingtone
        {
            // Before a load this returns string.Empty rather than null, and the other ringtone
            // getters below behave the same way.
            get
            {
                if (ringtonePrefs != null)
                {
                    return ringtonePrefs.NewmailRingtone;
                }
                return string.Empty;
            }
            set
            {
                // A value set before ringtonePrefs exists is dropped, not kept for later, and the
                // other setters below do the same.
                if (ringtonePrefs != null)
                {
                    ringtonePrefs.NewmailRingtone = value;
                }
            }
        }

        /// <summary>
        /// Get or set Call ringtone
        /// </summary>
        public string CallRingtone
        {
            get
            {
                if (ringtonePrefs != null)
                {
                    return ringtonePrefs.CallRingtone;
                }
                return string.Empty;
            }
            set
            {
                if (ringtonePrefs != null)
                {
                    ringtonePrefs.CallRingtone = value;
                }
            }
        }

        /// <summary>
        /// Get or set SMS Ringtone
        /// </summary>
        public string SmsRingtone
        {
            get
            {
                if (ringtonePrefs != null)
                {
                    return ringtonePrefs.SmsRingtone;
                }
                return string.Empty;
            }
            set
            {
                if (ringtonePrefs != null)
                {
                    ringtonePrefs.SmsRingtone = value;
                }
            }
        }

        /// <summary>
        /// Get or set Voicemail Ringtone
        /// </summary>
        public string VoicemailRingtone
        {
            get
            {
                if (ringtonePrefs != null)
                {
                    return ringtonePrefs.VoicemailRingtone;
                }
                return string.Empty;
            }
            set
            {
                if (ringtonePrefs != null)
                {
                    ringtonePrefs.VoicemailRingtone = value;
                }
            }
        }

        /// <summary>
        /// Get or set Sent Mail Ringtone
        /// </summary>
        public string SentMailRingtone
        {
            get
            {
                if (ringtonePrefs != null)
                {
                    return ringtonePrefs.SentMailRingtone;
                }
                return string.Empty;
            }
            set
            {
                if (ringtonePrefs != null)
                {
                    ringtonePrefs.SentMailRingtone = value;
                }
            }
        }

        /// <summary>
        /// Get or set Calendar alert ringtone
        /// </summary>
        public string CalendarAlartRingtone
        {
            get
            {
                if (ringtonePrefs != null)
                {
                    return ringtonePrefs.CalendarAlartRingtone;
                }
                return string.Empty;
            }
            set
            {
                if (ringtonePrefs != null)
                {
                    ringtonePrefs.CalendarAlartRingtone = value;
                }
            }
        }

        /// <summary>
        /// Get or set Reminder Alert ringtone
        /// </summary>
        public string ReminderAlertRingtone
        {
            get
            {
                if (ringtonePrefs != null)
                {
                    return ringtonePrefs.ReminderAlertRingtone;
                }
                return string.Empty;
            }
            set
            {
                if (ringtonePrefs != null)
                {
                    ringtonePrefs.ReminderAlertRingtone = value;
                }
            }
        }

        /// <summary>
        /// Get or set Sent Tweet ringtone
        /// </summary>
        public string SentTweetRingtone
        {
            get
            {
                if (ringtonePrefs != null)
                {
                    return ringtonePrefs.SentTweetRingtone;
                }
                return string.Empty;
            }
            set
            {
                if (ringtonePrefs != null)
                {
                    ringtonePrefs.SentTweetRingtone = value;
                }
            }
        }

        /// <summary>
        /// Get or set Facebook post ringtone
        /// </summary>
        public string FacebookPostRingtone
        {
            get
            {
                if (ringtonePrefs != null)
                {
                    return ringtonePrefs.FacebookPostRingtone;
                }
                return string.Empty;
            }
            set
            {
                if (ringtonePrefs != null)
                {
                    ringtonePrefs.FacebookPostRingtone = value;
                }
            }
        }

        /// <summary>
        /// Get or set Airdrop ringtone
        /// </summary>
        public string AirDropRingtone
        {
            get
            {
                if (ringtonePrefs != null)
                {
                    return ringtonePrefs.AirDropRingtone;
                }
                return string.Empty;
            }
            set
            {
                if (ringtonePrefs != null)
                {
                    ringtonePrefs.AirDropRingtone = value;
                }
            }
        }

        /// <summary>
        /// Stored only in this object: neither Load, Save nor Assign reads or writes this value or
        /// MediaVolume.
        /// </summary>
        public int RingerVolume
        {
            get;
            set;
        }

        public int MediaVolume
        {
            get;
            set;
        }

        public bool SilentVibrate
        {
            // Reports true until a load has parsed the preferences; the other three switches below
            // do the same.
            get { return ringtonePrefs == null ? true : ringtonePrefs.SilentVibrate; }
            set
            {
                if (ringtonePrefs != null)
                {
                    ringtonePrefs.SilentVibrate = value;
                }
            }
        }

        public bool RingVibrate
        {
            get { return ringtonePrefs == null ? true : ringtonePrefs.RingVibrate; }
            set
            {
                if (ringtonePrefs != null)
                {
                    ringtonePrefs.RingVibrate = value;
                }
            }
        }

        public bool LockSound
        {
            get { return ringtonePrefs == null ? true : ringtonePrefs.LockSound; }
            set
            {
                if (ringtonePrefs != null)
                {
                    ringtonePrefs.LockSound = value;
                }
            }
        }

        public bool KeyboardSound
        {
            get { return ringtonePrefs == null ? true : ringtonePrefs.KeyboardSound; }
            set
            {
                if (ringtonePrefs != null)
                {
                    ringtonePrefs.KeyboardSound = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// Mark data dirted
        /// </summary>
        public void MarkDirted()
        {
            // Only changes the state; it does not start a reload or a save.
            syncState = SyncState.Dirted;
        }

        /// <summary>
        /// Synchrolize data to other's data
        /// </summary>
        /// <param name="source">Source data</param>
        public virtual void Assign(object source)
        {
            // Copies the ten ringtones and four switches but not the two volumes, and ignores a
            // source that is not an ISoundSetting. Because the setters drop values while
            // ringtonePrefs is null, this copies nothing into a manager that has not been loaded.
            ISoundSetting setting = source as ISoundSetting;
            if (setting != null)
            {
                this.CallRingtone = setting.CallRingtone;
                this.SmsRingtone = setting.SmsRingtone;
                this.NewmailRingtone = setting.NewmailRingtone;
                this.VoicemailRingtone = setting.VoicemailRingtone;
                this.SentMailRingtone = setting.SentMailRingtone;
                this.SentTweetRingtone = setting.SentTweetRingtone;
                this.CalendarAlartRingtone = setting.CalendarAlartRingtone;
                this.ReminderAlertRingtone = setting.ReminderAlertRingtone;
                this.FacebookPostRingtone = setting.FacebookPostRingtone;
                this.AirDropRingtone = setting.AirDropRingtone;
                this.SilentVibrate = setting.SilentVibrate;
                this.RingVibrate = setting.RingVibrate;
                this.LockSound = setting.LockSound;
                this.KeyboardSound = setting.KeyboardSound;
            }
        }

        #region Load

        /// <summary>
        /// Loads ringtone from ios local file
        /// </summary>
        /// <param name="completed"></param>
        /// <param name="userState"></param>
        /// <returns>IAsyncTask</returns>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            // Starts the task and hands it back at once; the outcome arrives through completed.
            return GetLoadTask(completed, userState).Start(ExpectTaskState.Working);
        }

        internal AsyncTask GetLoadTask(SyncCompletedHandler completed, object userState)
        {
            // Builds the load task without starting it, so SaveWorker can run it inline through
            // ExecuteTask.
            return AsyncTask.NewTask(string.Empty, LoadWorker, completed, userState);
        }

        /// <summary>
        /// 从默认的加载 ringtone
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        private bool LoadWorker(AsyncTask task)
        {
            // Becomes true only when the file is both located and parsed; a path whose file cannot
            // be parsed still counts as a failure.
            bool isSuccess = false;

            // This subtask locates the preferences file and runs inside the current task; its
            // DBPath is read afterwards on both success and failure.
            RingtonePrefsDBLoadTask prefsDBLoadTask = new RingtonePrefsDBLoadTask(this, SyncLoadKind.Sync, null, null);
            if (task.ExecuteTask(prefsDBLoadTask))
            {
                springboardPath = prefsDBLoadTask.DBPath;
                // FromFile can return null. The retagging below still runs in that case and clears
                // every ringtone's Type to None.
                ringtonePrefs = RingtonePrefs.FromFile(springboardPath);
                if (ringtonePrefs != null)
                {
                    Loger.Info("springboard call ringtone:", ringtonePrefs.CallRingtone);
                    Loger.Info("springboard message ringtone:", ringtonePrefs.SmsRingtone);
                    Loger.Info("springboard email ringtone:", ringtonePrefs.NewmailRingtone);
                    Loger.Info("springboard voicemail ringtone:", ringtonePrefs.VoicemailRingtone);
                    isSuccess = true;
                }

                // The list's SyncRoot is held while each ringtone's Type is rewritten.
                lock (device.RingtoneManager.Ringtones.SyncRoot)
                {
                    foreach (Ringtone ringtone in device.RingtoneManager.Ringtones)
                    {
                        // Type is replaced, not merged: it starts at None, so a ringtone that no
                        // preference names loses any flags it had, and so does every ringtone
                        // without a UID.
                        RingtoneType type = RingtoneType.None;
                        string uid = ringtone.UID;
                        if (ringtonePrefs != null && !string.IsNullOrEmpty(uid))
                        {
                            // Matching is by substring. With UID "ABC", a value of "itunes:ABC"
                            // (the form SaveWorker writes) sets Call, and a ringtone named by both
                            // the call and SMS preferences ends up with Call | Sms.
                            if (ringtonePrefs.CallRingtone.Contains(uid))
                            { type |= RingtoneType.Call; }
                            if (ringtonePrefs.NewmailRingtone.Contains(uid))
                            { type |= RingtoneType.NewMail; }
                            if (ringtonePrefs.SmsRingtone.Contains(uid))
                            { type |= RingtoneType.Sms; }
                            if (ringtonePrefs.VoicemailRingtone.Contains(uid))
                            { type |= RingtoneType.Voicemail; }

                            if (ringtonePrefs.SentMailRingtone.Contains(uid))
                            { type |= RingtoneType.SentMail; }
                            if (ringtonePrefs.CalendarAlartRingtone.Contains(uid))
                            { type |= RingtoneType.CalendarAlert; }
                            if (ringtonePrefs.ReminderAlertRingtone.Contains(uid))
                            { type |= RingtoneType.ReminderAlert; }
                            if (ringtonePrefs.SentTweetRingtone.Contains(uid))
                            { type |= RingtoneType.SentTweet; }
                            if (ringtonePrefs.FacebookPostRingtone.Contains(uid))
                            { type |= RingtoneType.FacebookPost; }
                            if (ringtonePrefs.AirDropRingtone.Contains(uid))
                            { type |= RingtoneType.AirDrop; }
                        }
                        ringtone.Type = type;
                    }
                }
            }

            if (isSuccess)
            {
                // Only a successful load marks the data as synchronized and advances the version.
                this.syncState = SyncState.Synchronized;
                this.syncVersion++;
            }
            else
            {
                // The path is kept even when parsing failed, so a later SaveWorker skips the load
                // and retries the parse from this path.
                springboardPath = prefsDBLoadTask.DBPath;
                this.syncState = SyncState.Unknown;
            }

            return isSuccess;
        }
        #endregion

        #region Save

        /// <summary>
        /// Save ringtone to device
        /// </summary>
        /// <param name="completed">回调函数</param>
        /// <param name="userState">用户设定的任意对象</param>
        /// <returns>AysncTask</returns>
        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            // Unlike the Viber saves, this starts at once instead of waiting in a transaction.
            AsyncTask task = GetSaveTask(completed, userState);
            task.Start();
            return task;
        }

        internal AsyncTask GetSaveTask(SyncCompletedHandler completed, object userState)
        {
            return AsyncTask.NewTask(string.Empty, SaveWorker, completed, userState);
        }

        private bool SaveWorker(AsyncTask task)
        {
            // Starts as true, so a save in which no preference changed succeeds without writing
            // anything.
            bool isSuccedss = true;

            //before save first it load ringtone
            if (string.IsNullOrEmpty(springboardPath))
            {
                // The load's own result is not checked; the two null tests below decide whether
                // the save can continue.
                task.ExecuteTask(this.GetLoadTask(null, null), 0.5);
            }
            if (ringtonePrefs == null)
            {
                // If a load found the path but could not parse the file, this tries once more.
                // When it still yields null, the save reports failure.
                ringtonePrefs = RingtonePrefs.FromFile(springboardPath);
            }
            if (ringtonePrefs == null)
            {
                return false;
            }

            // Ringtones are applied in list order, so if two ringtones both carry Call, the later
            // one's UID wins. Any preference that no ringtone flags keeps its current value.
            foreach (Ringtone ringtone in device.RingtoneManager.Ringtones)
            {
                // we now use pesudo uid, so check uid (eg. call sound have no uid)
                if (!string.IsNullOrEmpty(ringtone.UID))
                {
                    // For UID "ABC" this gives "itunes:ABC", which LoadWorker's Contains test maps
                    // back to the same ringtone.
                    string framed = string.Format("itunes:{0}", ringtone.UID);
                    if((ringtone.Type & RingtoneType.Call) == RingtoneType.Call)
                    {
                        ringtonePrefs.CallRingtone = framed;
                    }
                    if ((ringtone.Type & RingtoneType.Sms) == RingtoneType.Sms)
                    {
                        ringtonePrefs.SmsRingtone = framed;
                    }
                    if ((ringtone.Type & RingtoneType.Voicemail) == RingtoneType.Voicemail)
                    {
                        ringtonePrefs.VoicemailRingtone = framed;
                    }
                    if ((ringtone.Type & RingtoneType.NewMail) == RingtoneType.NewMail)
                    {
                        ringtonePrefs.NewmailRingtone = framed;
                    }
                    if ((ringtone.Type & RingtoneType.SentMail) == RingtoneType.SentMail)
                    {
                        ringtonePrefs.SentMailRingtone = framed;
                    }
                    if ((ringtone.Type & RingtoneType.CalendarAlert) == RingtoneType.CalendarAlert)
                    {
                        ringtonePrefs.CalendarAlartRingtone = framed;
                    }
                    if ((ringtone.Type & RingtoneType.ReminderAlert) == RingtoneType.ReminderAlert)
                    {
                        ringtonePrefs.ReminderAlertRingtone = framed;
                    }
                    if ((ringtone.Type & RingtoneType.SentTweet) == RingtoneType.SentTweet)
                    {
                        ringtonePrefs.SentTweetRingtone = framed;
                    }
                    if ((ringtone.Type & RingtoneType.FacebookPost) == RingtoneType.FacebookPost)
                    {
                        ringtonePrefs.FacebookPostRingtone = framed;
                    }
                    if ((ringtone.Type & RingtoneType.AirDrop) == RingtoneType.AirDrop)
                    {
                        ringtonePrefs.AirDropRingtone = framed;
                    }
                }
            }

            // The file is written only when RingtonePrefs reports a change after the assignments
            // above.
            if (ringtonePrefs.Modified)
            {
                SaveRingtonePrefsTask saveTask = new SaveRingtonePrefsTask(this, ringtonePrefs, null, null);
                // The save subtask's result becomes the result of the whole save.
                isSuccedss = task.ExecuteTask(saveTask);
            }

            return isSuccedss;
        }
        #endregion
    }
}
