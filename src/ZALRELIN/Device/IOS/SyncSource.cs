/*
 * Names two sync sources, iTunes and iCloud, numbered 0 and 1.
 */
namespace ZALRELIN.Device.IOS
{
    public enum SyncSource
    {
        ///<summary>iTunes</summary>
        iTunes,

        ///<summary>iCloud</summary>
        iCloud,
    }
}
