// Stand-in for the Windows Image Acquisition (WIA) API, which exists only on Windows: it declares
// the members the camera-roll delete of devices below iOS 8 calls, so that code compiles here.
namespace System.Windows.WIA
{
    /// <summary>
    /// An item (a folder or an image) of a WIA device.
    /// </summary>
    public interface IWiaItem
    {
        /// <summary>
        /// Deletes the item from the device.
        /// </summary>
        void DeleteItem(int flags);

        /// <summary>
        /// The child item of the given name; null when there is none.
        /// </summary>
        IWiaItem FindItemByName(int flags, string name);
    }
}
