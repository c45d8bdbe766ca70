namespace ZALRELIN.Device
{
    /// <summary>
    /// Whether a clean-up pass leaves an app's file alone: Unknow until decided, NotIgnore when it
    /// may be removed, ByApp when the user kept the app's files, Mask when the file is hidden from
    /// the counts altogether.
    /// </summary>
    public enum AppIgnoreType
    {
        Unknow = 0,
        NotIgnore,
        ByApp,
        Mask,
    }
}
