/*
 * Orientation values from Unknown at 0 up to Right at 8.
 */
namespace ZALRELIN.Device.IOS
{
	public enum EXIFOrientation
	{
		Unknown,
		Top,
		TopFlip,
		Bottom,
		BottomFlip,
		LeftFlip,
		Left,
		RightFlip,
		Right
	}
}
