/*
 * Adds no behavior to MediaItem and only forwards album and data to the wrapping constructor.
 */
namespace A
{
	internal class SecondaryMediaItem : MediaItem
	{
		public SecondaryMediaItem(SKF album, MediaItem.MediaData data) : base(album, data)
		{
		}
	}
}
