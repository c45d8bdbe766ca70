// Stand-in for the Windows Portable Devices (WPD) API, which exists only on Windows: it declares
// the members the camera-roll delete of devices below iOS 8 calls, so that code compiles here.
namespace System.Windows.WPD
{
    /// <summary>
    /// An opened portable device (or an object of it). None can be opened here, where there is no
    /// WPD service.
    /// </summary>
    public class WpdObject
    {
        private WpdObject()
        {
        }
    }
}
