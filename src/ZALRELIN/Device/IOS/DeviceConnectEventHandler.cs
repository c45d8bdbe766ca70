/*
 * Delegate for device connect and disconnect events carrying DeviceConnectEventArgs.
 */
namespace ZALRELIN.Device.IOS
{
	public delegate void DeviceConnectEventHandler(object sender, DeviceConnectEventArgs e);
}
