// Stand-in for the Windows Image Acquisition (WIA) API, which exists only on Windows: it declares
// the members the camera-roll delete of devices below iOS 8 calls, so that code compiles here.
namespace System.Windows.WIA
{
    /// <summary>
    /// Finds WIA devices and items. Without the WIA service no device is ever found.
    /// </summary>
    public static class WIAHelper
    {
        /// <summary>
        /// The root items of the WIA devices matching the name, custom name and driver key; none
        /// here, where there is no WIA service.
        /// </summary>
        public static WiaItem[] CreateWiaMgr(string deviceName, string customName, string driverKey)
        {
            return new WiaItem[0];
        }

        /// <summary>
        /// Searches the item tree under root for the item of the given name; needs the WIA
        /// service.
        /// </summary>
        public static IWiaItem FindItem(IWiaItem root, string name)
        {
            throw new PlatformNotSupportedException("Searching WIA items needs the Windows Image Acquisition service.");
        }
    }
}
