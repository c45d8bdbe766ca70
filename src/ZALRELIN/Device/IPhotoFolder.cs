namespace ZALRELIN.Device
{
    /// <summary>
    /// An album of the device photo library.
    /// </summary>
    public interface IPhotoFolder : IBaseFolder, IObjectIdKeyDataItem
    {
        IPhotoList Items { get; }
    }
}
