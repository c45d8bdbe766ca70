/*
 * Metrics holds a count, a physical size and a purgeable size. AssetMetrics extends it with one
 * Metrics per data class, while MediaMetrics and PhotoMetrics split Media and Photo into subkinds.
 * Because Metrics derives from Params, it can be an AirCommand payload.
 */
namespace ZALRELIN.Device.IOS.Protocols.ATCCommands
{
	internal class Metrics : Params
	{
		public int _Count;

		public long _PhysicalSize;

		public long _PurgeableSize;
	}

	internal class AssetMetrics : Metrics
	{
		public Metrics Application;

		public Metrics Book;

		public Metrics Data;

		public MediaMetrics Media;

		public PhotoMetrics Photo;

		public Metrics Ringtone;

		public Metrics VoiceMemo;

		public Metrics Logs;

		public Metrics Proofing;

		public Metrics UserData;
	}

	internal class MediaMetrics
	{
		public Metrics Audiobook;

		public Metrics Movie;

		public Metrics Music;

		public Metrics MusicVideo;

		public Metrics Podcast;

		public Metrics TVEpisode;

		public Metrics iTunesU;

		public Metrics iTunesUVideo;

		public Metrics VideoPodcast;

		public Metrics HomeVideo;
	}

	internal class PhotoMetrics
	{
		public Metrics CameraRoll;

		public Metrics Photo;
	}
}
