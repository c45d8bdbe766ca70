using System;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The sound settings of the device's springboard preferences (a local copy of
    /// Library/Preferences/com.apple.springboard.plist): the tone of each alert, kept as a tone
    /// identifier ("itunes:&lt;GUID&gt;" for a synced ringtone, "system:&lt;name&gt;" for a
    /// built-in one), and the vibrate and click switches. A tone that is not set reads as empty;
    /// a switch that is not set reads as on. Changes stay in memory until Commit writes the file.
    /// </summary>
    internal class RingtonePrefs
    {
        private const string CallRingtoneKey = "ringtone";
        private const string SmsRingtoneKey = "sms-sound-identifier";
        private const string VoicemailRingtoneKey = "voicemail-sound-identifier";
        private const string NewmailRingtoneKey = "new-mail-sound-identifier";
        private const string SentMailRingtoneKey = "sent-mail-sound-identifier";
        private const string CalendarAlartRingtoneKey = "calendar-alarm-sound-identifier";
        private const string ReminderAlertRingtoneKey = "reminder-alert-sound-identifier";
        private const string SentTweetRingtoneKey = "tweet-sent-sound-identifier";
        private const string FacebookPostRingtoneKey = "facebook-post-sound-identifier";
        private const string AirDropRingtoneKey = "airdrop-sound-identifier";
        private const string RingVibrateKey = "ring-vibrate";
        private const string SilentVibrateKey = "silent-vibrate";
        private const string LockSoundKey = "lock-unlock";
        private const string KeyboardSoundKey = "keyboard";

        private readonly string path;
        private readonly NSDictionary prefs;
        private bool modified;

        private RingtonePrefs(string path, NSDictionary prefs)
        {
            this.path = path;
            this.prefs = prefs;
        }

        /// <summary>
        /// The settings of the preferences file; null when the file is missing or is no plist
        /// dictionary.
        /// </summary>
        public static RingtonePrefs FromFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            try
            {
                NSDictionary prefs = NSDictionary.FromFile(path);
                return prefs == null ? null : new RingtonePrefs(path, prefs);
            }
            catch (Exception ex)
            {
                Loger.Write("Read springboard preferences: " + path, ex);
                return null;
            }
        }

        /// <summary>Whether a setting was changed since the file was read or last committed.</summary>
        public bool Modified
        {
            get { return modified; }
        }

        /// <summary>
        /// Writes the settings back to the file (binary, as the device keeps it) when they were
        /// changed.
        /// </summary>
        public void Commit()
        {
            if (modified)
            {
                prefs.Save(path, NSPropertyListFormat.Binary);
                modified = false;
            }
        }

        public string CallRingtone
        {
            get { return GetTone(CallRingtoneKey); }
            set { SetTone(CallRingtoneKey, value); }
        }

        public string SmsRingtone
        {
            get { return GetTone(SmsRingtoneKey); }
            set { SetTone(SmsRingtoneKey, value); }
        }

        public string VoicemailRingtone
        {
            get { return GetTone(VoicemailRingtoneKey); }
            set { SetTone(VoicemailRingtoneKey, value); }
        }

        public string NewmailRingtone
        {
            get { return GetTone(NewmailRingtoneKey); }
            set { SetTone(NewmailRingtoneKey, value); }
        }

        public string SentMailRingtone
        {
            get { return GetTone(SentMailRingtoneKey); }
            set { SetTone(SentMailRingtoneKey, value); }
        }

        public string CalendarAlartRingtone
        {
            get { return GetTone(CalendarAlartRingtoneKey); }
            set { SetTone(CalendarAlartRingtoneKey, value); }
        }

        public string ReminderAlertRingtone
        {
            get { return GetTone(ReminderAlertRingtoneKey); }
            set { SetTone(ReminderAlertRingtoneKey, value); }
        }

        public string SentTweetRingtone
        {
            get { return GetTone(SentTweetRingtoneKey); }
            set { SetTone(SentTweetRingtoneKey, value); }
        }

        public string FacebookPostRingtone
        {
            get { return GetTone(FacebookPostRingtoneKey); }
            set { SetTone(FacebookPostRingtoneKey, value); }
        }

        public string AirDropRingtone
        {
            get { return GetTone(AirDropRingtoneKey); }
            set { SetTone(AirDropRingtoneKey, value); }
        }

        public bool RingVibrate
        {
            get { return GetSwitch(RingVibrateKey); }
            set { SetSwitch(RingVibrateKey, value); }
        }

        public bool SilentVibrate
        {
            get { return GetSwitch(SilentVibrateKey); }
            set { SetSwitch(SilentVibrateKey, value); }
        }

        public bool LockSound
        {
            get { return GetSwitch(LockSoundKey); }
            set { SetSwitch(LockSoundKey, value); }
        }

        public bool KeyboardSound
        {
            get { return GetSwitch(KeyboardSoundKey); }
            set { SetSwitch(KeyboardSoundKey, value); }
        }

        private string GetTone(string key)
        {
            return prefs.TryGetValue(key, string.Empty) ?? string.Empty;
        }

        private void SetTone(string key, string value)
        {
            if (value == null)
            {
                value = string.Empty;
            }
            if (GetTone(key) != value)
            {
                prefs[key] = value;
                modified = true;
            }
        }

        private bool GetSwitch(string key)
        {
            return prefs.TryGetValue(key, true);
        }

        private void SetSwitch(string key, bool value)
        {
            object current;
            if (!prefs.TryGetValue(key, out current) || !(current is bool) || (bool)current != value)
            {
                prefs[key] = value;
                modified = true;
            }
        }
    }
}
