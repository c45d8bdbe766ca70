/*
 * Waits for the "AssetManifest" command and collects its Params/AssetManifest Media and Photo
 * entries as MetadataItem lists. When autoSetFileError is set, it also reports each collected
 * asset back through SendFileError. That call runs on the reader thread while the wait-task list
 * is locked.
 */
using ZALRELIN.Device.IOS.COM;
using ZALRELIN.Serialization;
using System.Data.Common;
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS.COM
{
	public class AssetManifestWait:CmdWait
	{
		AirTraff airTraff;
		bool autoSetFileError;

		public AssetManifestWait(AirTraff airTraff,bool autoSetFileError):
			base("AssetManifest")
		{
			this.airTraff=airTraff;
			this.autoSetFileError=autoSetFileError;
		}

		/// <summary>
		/// Both lists keep growing across every matching message; Reset does not clear them, and
		/// the properties return copies.
		/// </summary>
		List<MetadataItem> _medias=new List<MetadataItem>();
		List<MetadataItem> _photos=new List<MetadataItem>();

		public MetadataItem[] MediasMetadataItems
		{
			get
			{
				return _medias.ToArray();
			}
		}

		public MetadataItem[] PhotosMetadataItems
		{
			get
			{
				return _photos.ToArray();
			}
		}

		/// <summary>
		/// Each entry has its own try, so a malformed entry is skipped and the rest are still read.
		/// The outer try skips a whole section whose path is missing, and the Media and Photo
		/// sections do not affect each other. The method always returns true.
		/// </summary>
		protected override bool DoCommand(NSDictionary dict)
		{
			try
			{
				foreach (var media in (NSArray)((NSDictionary)((NSDictionary)dict["Params"])["AssetManifest"])["Media"])
				{
					try
					{
						// Only Media entries carry Variant/AssetParts; Photo items keep the
						// default assetParts.
						int assetParts = (int)((NSDictionary)((NSDictionary)media)["Variant"])["AssetParts"];
						string assetID = (string)((NSDictionary)media)["AssetID"];
						bool isDownload = (bool)((NSDictionary)media)["IsDownload"];
                        MetadataItem item = new MetadataItem()
                        {
                            assetID = assetID,
                            isDownload = isDownload,
                            assetParts = assetParts
                        };
						_medias.Add(item);

						if(autoSetFileError)
						{
							airTraff.SendFileError(AirTraffType.Media,assetID);
						}
					}
					catch
					{

					}
				}
			}
			catch
			{
			}

			try
			{
				foreach (var photo in (NSArray)((NSDictionary)((NSDictionary)dict["Params"])["AssetManifest"])["Photo"])
				{
					try
					{
						string assetID = (string)((NSDictionary)photo)["AssetID"];
						bool isDownload = (bool)((NSDictionary)photo)["IsDownload"];
                        MetadataItem item = new MetadataItem()
						{
							assetID=assetID,
							isDownload=isDownload
						};
						_photos.Add(item);

						if(autoSetFileError)
						{
							// Photo assets are reported with the Photo type.
							airTraff.SendFileError(AirTraffType.Photo,assetID);
						}
					}
					catch
					{

					}
				}
			}
			catch
			{
			}

			return true;
		}
	}
}
