namespace ZALRELIN.Device
{
    /// <summary>
    /// Kind of a favourite album: a user album (None), or one of the smart albums of the device.
    /// None is 0 so that it matches AlbumSubClass.None of the photo sync.
    /// </summary>
    public enum FavoriteSubClass
    {
        None = 0,
        Albums,
        Event,
        Face,
        LastImport,
        DepthEffect,
        People,
        Places,
        Favorites,
        Selfies,
        Panoramas,
        Videos,
        SloMo,
        TimeLapse,
        Bursts,
        AllImport,
        LivePhotos,
        Screenshots
    }
}
