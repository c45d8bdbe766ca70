/*
 * Entry kinds starting at File = 1, so Unknown ends at 9.
 */
namespace ZALRELIN.Device.IOS
{
	public enum FileType
	{
		File = 1,
		Folder,
		BlockDevice,
		CharDevice,
		FIFO,
		Link,
		FileMask,
		Socket,
		Unknown
	}
}
