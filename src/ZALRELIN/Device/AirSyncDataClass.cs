namespace ZALRELIN.Device
{
    /// <summary>
    /// Data class of an AirTraffic (ATC) sync session; the value is the data class name the
    /// protocol sends.
    /// </summary>
    public static class AirSyncDataClass
    {
        public const string Media = "Media";
        public const string Photo = "Photo";
    }
}
