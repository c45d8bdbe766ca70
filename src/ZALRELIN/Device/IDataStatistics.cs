namespace ZALRELIN.Device
{
    /// <summary>
    /// Counts of the device's data, by kind.
    /// </summary>
    public interface IDataStatistics
    {
        IStatItem Contacts { get; }

        IStatItem Sms { get; }

        IStatItem MMS { get; }

        IStatItem Msg { get; }

        IStatItem AppInfo { get; }

        IStatItem Photos { get; }

        IStatItem Musics { get; }

        IStatItem Movies { get; }

        IStatItem Calllog { get; }

        IStatItem Events { get; }

        IStatItem Medias { get; }

        IStatItem Playlists { get; }
    }
}
