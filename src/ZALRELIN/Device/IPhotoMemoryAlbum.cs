namespace ZALRELIN.Device
{
    /// <summary>
    /// An album whose photos are kept in memory by the photo manager (loaded from the photo
    /// database, or made on the host).
    /// </summary>
    public interface IPhotoMemoryAlbum : IPhotoFolder
    {
    }
}
