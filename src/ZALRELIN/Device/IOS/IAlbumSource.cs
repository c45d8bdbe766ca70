namespace ZALRELIN.Device.IOS
{
    /// <summary>A library that offers its tracks grouped by album.</summary>
    internal interface IAlbumSource
    {
        IGroupFolder Albums { get; }
    }
}
