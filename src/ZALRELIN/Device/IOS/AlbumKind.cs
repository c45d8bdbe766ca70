/*
 * Albums are Real, the zero default, or Virtual.
 */
namespace ZALRELIN.Device.IOS
{
	public enum AlbumKind
	{
		Real,
		Virtual
	}
}
