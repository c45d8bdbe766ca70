namespace ZALRELIN.Device.IOS
{
    /// <summary>A library that offers its tracks grouped by artist.</summary>
    internal interface IArtistSource
    {
        IGroupFolder Artists { get; }
    }
}
