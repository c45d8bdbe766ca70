// Stand-in for the Windows Portable Devices (WPD) API, which exists only on Windows: it declares
// the members the camera-roll delete of devices below iOS 8 calls, so that code compiles here.
using System.Collections.Generic;

namespace System.Windows.WPD
{
    /// <summary>
    /// Opens portable devices and deletes their objects. Without the WPD service no device is
    /// ever opened, so the object calls can't be reached with a device.
    /// </summary>
    public static class PortableDeviceHelper
    {
        /// <summary>
        /// Opens the portable device of the device node id whose serial number is psn; null here,
        /// where there is no WPD service.
        /// </summary>
        public static WpdObject CreateDevice(string deviceId, string psn)
        {
            return null;
        }

        /// <summary>
        /// The object ids (with their names) of the device's objects whose names are keys of
        /// names.
        /// </summary>
        public static Dictionary<string, string> GetObjectsIDlist(WpdObject device, Dictionary<string, object> names)
        {
            throw new PlatformNotSupportedException("Listing portable device objects needs the Windows Portable Devices service.");
        }

        /// <summary>
        /// Deletes the objects of the ids; errors gets one result code for each.
        /// </summary>
        public static bool DeleteItem(WpdObject device, ICollection<string> objectIds, out IList<int> errors)
        {
            throw new PlatformNotSupportedException("Deleting portable device objects needs the Windows Portable Devices service.");
        }

        /// <summary>
        /// Deletes the object of the name, looked up in the ids of idNames.
        /// </summary>
        public static bool DeleteItem(WpdObject device, string name, Dictionary<string, string> idNames)
        {
            throw new PlatformNotSupportedException("Deleting portable device objects needs the Windows Portable Devices service.");
        }
    }
}
