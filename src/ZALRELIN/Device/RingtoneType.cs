using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Sound-setting roles a ringtone fills, one bit a role; SMS and Sms, Voice and Voicemail are
    /// the same role.
    /// </summary>
    [Flags]
    public enum RingtoneType
    {
        None = 0,
        Call = 0x1,
        Sms = 0x2,
        SMS = Sms,
        Voicemail = 0x4,
        Voice = Voicemail,
        NewMail = 0x8,
        SentMail = 0x10,
        CalendarAlert = 0x20,
        ReminderAlert = 0x40,
        SentTweet = 0x80,
        FacebookPost = 0x100,
        AirDrop = 0x200,
    }
}
