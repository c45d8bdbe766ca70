/*
 * Wraps a database file path in a KikDB; the device overload passes the caller's check flag and
 * ignores the device, while the path-only overload passes true.
 */
namespace ZALRELIN.Device.IOS.Kik
{
    using ZALRELIN.Common;
    using ZALRELIN.Device.Base;
    using ZALRELIN.Device.IOS.Protocols;

    /// <summary>
    /// Kik app 相关
    /// </summary>
    static class KikUtils
    {

        public static IKikDB GetKikDB(AMDevice device, string dbpath, bool needCheckCreateDB)
        {
            return new KikDB(dbpath, needCheckCreateDB);
        }

        public static IKikDB GetKikDB(string dbpath)
        {
            return new KikDB(dbpath, true);
        }
    }
}
