namespace ZALRELIN.Device
{
    /// <summary>
    /// Result of a request to the helper app on the phone (photo access, similar-photo search, app
    /// list transfer). Success and Successed both mean the request was done.
    /// </summary>
    public enum AppGuardErrorCode
    {
        Success = 0,
        Successed = Success,
        Unknown,
        Unknow,
        Error_Unknown,
        Fail,
        Ready,
        Props_ServerError,
        ApplicationIsProtocal,
        AppGuardMobileGoAddApps,
        AppGuardMobileGoRemoveApps,
        PhotoDenied,
        SystemPhotoDenied,
        PhotoAccessDenied,
        CategroyDenied,
        Error_IniyialPhotoDenined,
        Error_IniyialPhotoNotNotDetermined,
        Warning_HasAccessPhotoWarning,
        Error_SimilarSearching,
        Error_SimilarSearchedDenined,
    }
}
