using System;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// A voicemail found by the database recovery scan of voicemail.db.
    /// </summary>
    public class DRVoicemail
    {
        public long RowId { get; set; }
        public long RemoteUid { get; set; }
        public bool Deleted { get; set; }
        public string Sender { get; set; }
        public DateTime Date { get; set; }
        /// <summary>Play time in seconds.</summary>
        public double Duration { get; set; }

        /// <summary>Copies the voicemail into a voicemail record, with RowId as its id.</summary>
        public void Fill(IOSVoicemailRecord record)
        {
            record.Id = RowId;
            record.uid = RemoteUid;
            record.Number = Sender;
            record.Title = Sender;
            record.AddedTime = record.ModifiedTime = Date;
            record.Duration = Duration;
            record.State = VoicemailState.Unread;
            record.Extension = "amr";
            record.FileName = RowId.ToString() + ".amr";
            record.IsRecovered = Deleted;
        }
    }
}
