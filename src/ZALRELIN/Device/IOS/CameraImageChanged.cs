/*
 * Delegate passing a size, the photo and the OS major version.
 */
namespace ZALRELIN.Device.IOS
{
	public delegate void CameraImagerChangedHandler(long size, IPhotoInfo photo, int osVersionMajor);
}
