/*
 * Kinds of app data to clean: AppNeed, AppCookie, AppCache, AppTmp.
 */
namespace ZALRELIN.Device.IOS
{
    public enum CleanType
    {
        AppNeed,
        AppCookie,
        AppCache,
        AppTmp
    }
}
