/*
 * Device working modes Normal, Recovery and DFU, numbered 0 to 2.
 */
namespace ZALRELIN.Device.IOS
{
	public enum IOSWorkingMode
	{
		Normal,
		Recovery,
		DFU
	}
}
