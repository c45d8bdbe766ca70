namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The items of one favourite album.
    /// </summary>
    internal class FavoriteItemList : DataItemList<FavoriteItem, IDataItem>
    {
    }
}
