namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// The content of a recovered Kik message (a row of ZKIKATTACHMENT).
    /// </summary>
    public class DRKikAttachment
    {
        /// <summary>The local copy of the content in the backup; empty when the backup does not hold it.</summary>
        public string URL { get; internal set; }

        /// <summary>
        /// The content entry of the attachment: its path in the Kik group domain
        /// ("cores/private/&lt;account key&gt;/attachments/&lt;content&gt;"), whose last part names the file.
        /// </summary>
        public string Type { get; internal set; }
    }
}
