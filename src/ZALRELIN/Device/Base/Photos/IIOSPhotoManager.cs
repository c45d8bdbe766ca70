namespace ZALRELIN.Device.Base.Photos
{
    /// <summary>
    /// The photo manager of an iOS device (photo library, favourite albums and the photo sync).
    /// </summary>
    public interface IIOSPhotoManager : IPhotoManager, IFavoriteManager
    {
    }
}
