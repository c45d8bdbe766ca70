namespace ZALRELIN.Device
{
    /// <summary>
    /// The ringtones chosen for the phone's alerts (by ringtone identifier) and its sound switches.
    /// </summary>
    public interface ISoundSetting
    {
        string CallRingtone { get; }

        string SmsRingtone { get; }

        string NewmailRingtone { get; }

        string VoicemailRingtone { get; }

        string SentMailRingtone { get; }

        string SentTweetRingtone { get; }

        string CalendarAlartRingtone { get; }

        string ReminderAlertRingtone { get; }

        string FacebookPostRingtone { get; }

        string AirDropRingtone { get; }

        bool SilentVibrate { get; }

        bool RingVibrate { get; }

        bool LockSound { get; }

        bool KeyboardSound { get; }
    }
}
