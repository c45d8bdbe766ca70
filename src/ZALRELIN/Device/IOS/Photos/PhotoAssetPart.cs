namespace ZALRELIN.Device.IOS.Photos
{
    /// <summary>
    /// One asset the device asks for in the AssetManifest of the photo sync (Params/AssetManifest/Photo).
    /// </summary>
    internal class PhotoAssetPart
    {
        public string assetID;
        public string assetType;
        public bool isDownloadable;
        /// <summary>
        /// The asset part (Variant/AssetParts) the file is sent as; -1 when the manifest has none.
        /// </summary>
        public int dataClass;
        /// <summary>
        /// The asset was answered (sent, or reported as failed).
        /// </summary>
        public bool sended;

        public PhotoAssetPart(string assetID, string assetType, bool isDownloadable, int dataClass)
        {
            this.assetID = assetID;
            this.assetType = assetType;
            this.isDownloadable = isDownloadable;
            this.dataClass = dataClass;
        }
    }
}
