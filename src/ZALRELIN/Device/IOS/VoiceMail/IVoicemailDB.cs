namespace ZALRELIN.Device.IOS.VoiceMail
{
    /// <summary>
    /// The local copy of voicemail.db that the save tasks write their changes into.
    /// </summary>
    internal interface IVoicemailDB
    {
        /// <summary>
        /// Writes the change of the voicemail (added, modified or deleted); gives the rows changed.
        /// </summary>
        int UpdateItem(Voicemail item);

        /// <summary>Deletes every voicemail; gives the rows deleted.</summary>
        int ClearAll();
    }
}
