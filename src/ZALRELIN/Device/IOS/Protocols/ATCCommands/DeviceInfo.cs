/*
 * Holds a single byte array field named Grappa.
 */
using ZALRELIN.Device.IOS.Protocols.ATCCommands;

namespace ZALRELIN.Device.IOS.Protocols.ATCCommands
{
	internal class DeviceInfo
	{
		public byte[] Grappa;
	}
}
