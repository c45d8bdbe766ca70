namespace ZALRELIN.Device.IOS
{
    /// <summary>A library that offers tracks.</summary>
    internal interface ITrackSource
    {
        ITrackFolder Tracks { get; }
    }
}
