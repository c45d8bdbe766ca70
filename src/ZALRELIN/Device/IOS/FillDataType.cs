/*
 * Fill content kinds: Zero, One, File or Rand, numbered 0 to 3.
 */
namespace ZALRELIN.Device.IOS
{
	public enum FillDataType
	{
		Zero,
		One,
		File,
		Rand
	}
}
