using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Row of voicemail.db (table voicemail) with the audio file that goes with it.
    /// </summary>
    public class IOSVoicemailRecord : DataRecord
    {
        /// <summary>ROWID of the voicemail; the audio file on the device is Library/Voicemail/{Id}.amr.</summary>
        public long Id { get; set; }
        /// <summary>remote_uid: the id of the voicemail on the carrier's server.</summary>
        public long uid;
        /// <summary>Number of the caller (sender).</summary>
        public string Number { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string FileName { get; set; }
        /// <summary>Extension of the audio file, without the dot.</summary>
        public string Extension { get; set; }
        public DateTime AddedTime { get; set; }
        public DateTime ModifiedTime { get; set; }
        /// <summary>Play time in seconds.</summary>
        public double Duration { get; set; }
        public VoicemailState State { get; set; }
        public long Size { get; set; }
        /// <summary>Path of the local copy of the audio file.</summary>
        public string LocalPath { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Genre { get; set; }
        public int Year { get; set; }
    }
}
