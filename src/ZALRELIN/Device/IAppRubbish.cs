namespace ZALRELIN.Device
{
    /// <summary>
    /// The junk files of one app (cache, cookies, temporary files) and whether a clean-up keeps
    /// them.
    /// </summary>
    public interface IAppRubbish : IAppItem
    {
        long TotalSize { get; }

        int TotalCount { get; }

        /// <summary>
        /// Size of the files a clean-up would remove (not ignored).
        /// </summary>
        long NormalSize { get; }

        int NormalCount { get; }

        IRubbishFileList CacheList { get; }

        IRubbishFileList CookieList { get; }

        IRubbishFileList TempList { get; }

        /// <summary>
        /// Keeps the files of this kind out of the clean-up; true when done.
        /// </summary>
        bool Ignore(AppRubbishType type);

        /// <summary>
        /// Lets the clean-up remove the files of this kind again; true when done.
        /// </summary>
        bool CancelIgnore(AppRubbishType type);
    }
}
