/*
 * Command payload carrying data class anchors and device info.
 */
namespace ZALRELIN.Device.IOS.Protocols.ATCCommands
{
	internal class ReadyForSync : Params
	{
		public DataclassAnchors DataclassAnchors;

		public DeviceInfo DeviceInfo;
	}
}
