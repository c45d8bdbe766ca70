/*
 * Whether a device event is a Connection (0) or a Disconnect (1).
 */
namespace ZALRELIN.Device.IOS
{
	public enum DeviceConnectAction
	{
		Connection,
		Disconnect
	}
}
