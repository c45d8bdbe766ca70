/*
 * Asset kinds: CameraVideo is 0, Camera 3, PhotoLib 256, Stream -1.
 */
namespace ZALRELIN.Device.IOS
{
	public enum AssetType
	{
		CameraVideo,
		Camera = 3,
		PhotoLib = 256,
		Stream = -1
	}
}
