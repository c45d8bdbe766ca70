/*
 * Album categories; Library follows Camera and takes 2, Stream 4, None 5.
 */
namespace ZALRELIN.Device.IOS
{
	public enum AlbumCategory
	{
		Camera = 1,
		Library,
		Stream = 4,
		None = 5
	}
}
