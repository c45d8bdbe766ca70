namespace ZALRELIN.Device
{
    /// <summary>
    /// A manager that holds favourite albums.
    /// </summary>
    public interface IFavoriteManager
    {
        IFavoriteFolders FavoriteFolders { get; }
    }
}
