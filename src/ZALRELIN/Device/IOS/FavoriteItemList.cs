namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The items of one favourite album.
    /// </summary>
    internal class FavoriteItemList : DataItemList<FavoriteItem, FavoriteItem>
    {
        /// <summary>
        /// The item that refers to this photo UUID; null when there is none.
        /// </summary>
        public FavoriteItem FindByMediaId(string mediaId)
        {
            foreach (FavoriteItem item in this)
            {
                if (item.MediaId == mediaId)
                {
                    return item;
                }
            }
            return null;
        }
    }
}
