using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A voicemail: who left it, when, how long it plays and whether it was listened to.
    /// </summary>
    public interface IVoicemail : IObjectIdKeyDataItem, IPlayableMedia, IMedia, IBaseMetaInfo
    {
        string Number { get; set; }

        string Name { get; set; }

        VoicemailState State { get; set; }

        DateTime AddedTime { get; }

        DateTime ModifiedTime { get; }
    }
}
