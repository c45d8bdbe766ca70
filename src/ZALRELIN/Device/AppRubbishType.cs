namespace ZALRELIN.Device
{
    /// <summary>
    /// Which junk files of an app an operation applies to: its cache, its cookies, its temporary
    /// files, or all three.
    /// </summary>
    public enum AppRubbishType
    {
        Cache = 0,
        Cookle,
        Tmp,
        Any,
    }
}
