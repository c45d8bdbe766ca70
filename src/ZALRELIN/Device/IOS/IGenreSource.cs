namespace ZALRELIN.Device.IOS
{
    /// <summary>A library that offers its tracks grouped by genre.</summary>
    internal interface IGenreSource
    {
        IGroupFolder Genres { get; }
    }
}
