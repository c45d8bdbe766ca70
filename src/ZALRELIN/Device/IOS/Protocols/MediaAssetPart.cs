namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// One asset the device asks for in the AssetManifest of an AirTraffic sync
    /// (params/AssetManifest/&lt;data class&gt;).
    /// </summary>
    internal class MediaAssetPart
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

        public MediaAssetPart(string assetID, string assetType, bool isDownloadable, int dataClass)
        {
            this.assetID = assetID;
            this.assetType = assetType;
            this.isDownloadable = isDownloadable;
            this.dataClass = dataClass;
        }
    }
}
