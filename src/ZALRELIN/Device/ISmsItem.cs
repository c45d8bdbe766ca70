using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A text message (SMS, MMS or iMessage) of a thread.
    /// </summary>
    public interface ISmsItem : IMsgItem
    {
        int Id { get; }

        /// <summary>Number of the other side (the sender, or the receiver of a sent message).</summary>
        string Number { get; set; }

        string Subject { get; }

        string Body { get; }

        SmsType SmsType { get; set; }

        DateTime Time { get; }

        SmsSendState SendState { get; }

        bool Read { get; }

        bool Locked { get; }

        /// <summary>Id of the contact of the number, as text.</summary>
        string ContactId { get; set; }
    }
}
