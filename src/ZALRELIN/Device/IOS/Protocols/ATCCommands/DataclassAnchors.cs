/*
 * One string anchor each for Book, Data, Media, Photo, Ringtone and VoiceMemo.
 */
namespace ZALRELIN.Device.IOS.Protocols.ATCCommands
{
	internal class DataclassAnchors
	{
		public string Book;

		public string Data;

		public string Media;

		public string Photo;

		public string Ringtone;

		public string VoiceMemo;
	}
}
