/*
 * Native library locations: system frameworks by absolute path, and two bundled dylibs that the
 * macOS loader resolves relative to the running executable through @executable_path.
 */
namespace ZALRELIN.Device.IOS.COM
{
	public static class Constants
	{
		public const string SystemLibrary = "@executable_path/../MonoBundle/libSystem.B.dylib";
		public const string MobileDeviceLibrary = "/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice";
		public const string CoreFoundationLibrary = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";
		public const string AirTrafficHostLibrary = "/System/Library/PrivateFrameworks/AirTrafficHost.framework/ath";

		public const string iMobileDeviceLib = "@executable_path/../MonoBundle/SEiMobileDeviceLib.dylib";
	}
}
