/*
 * Represents one attachment of a Viber message on an iOS device, with its data held in a record
 * from the shared base class. Thumbnails come from a local thumbnail file, then the local copy of
 * the file, and only then from the preview on the device through the device file service. Saving
 * does not write anything itself: the save task is passed to the manager that owns the message's
 * thread, which commits it later.
 */
using System;
using System.Drawing;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
	class ViberAttachment : BaseLocalAttachment<BaseViberAttachmentRecord>, IViberAttachment
	{
		ViberMsgItem owner;

		public ViberAttachment(ViberMsgItem owner)
		{
			this.owner = owner;
		}

		public ViberAttachment(ViberMsgItem owner, BaseViberAttachmentRecord newRecord)
			: base(newRecord)
		{
			this.owner = owner;
		}

		public ViberAttachment(ViberMsgItem owner, string title, string fileName, string mimeType, MediaType mediaType)
		{
			this.owner = owner;
			// The record is filled only when the attachment is created from these values, as it is
			// when a new attachment is added to a list; the other constructors either keep the
			// default record or take a loaded one.
			Record.From(title, fileName, mimeType, mediaType);
		}
		#region IAttachment 成员

		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			AsyncTask task = GetSaveTask(completed, userState);
			owner.Thread.Owner.AddTaskDelayCommit(task);
			return task;
		}

		internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
		{
			return null;
		}

		public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
		{
			// The local thumbnail is tried first, then the full local file. Each of these returns
			// a task at once, so the slower read from the device is used only when neither file
			// exists.
			if (File.Exists(Record.localthumb))
			{
				FileMediaHelper helper = new FileMediaHelper(Record.localthumb, Record.mimeType);
				return helper.GetThumbnail(storage, resolution, completed, userState);
			}
			else if (File.Exists(Record.localpath))
			{
				FileMediaHelper helper = new FileMediaHelper(Record.fileName, Record.localpath, Record.mimeType);
				return helper.GetThumbnail(storage, resolution, completed, userState);
			}
			return AsyncTask.NewTask<IFileConsumer, Size>(string.Empty, GetThumbnailWorker, storage, resolution, completed, userState);
		}

		/// <summary>
		/// Returns false when there is no file service or no preview on the device. Otherwise it
		/// decodes the preview and writes it to the storage as PNG, whatever its first format was.
		/// </summary>
		bool GetThumbnailWorker(AsyncTask task, IFileConsumer storage, Size resolution)
		{
			AFCFileService fileService = owner.Thread.Owner.Device.FileManager.FileService;
			string path = PreviewPath;
			if (fileService != null && fileService.FileExists(path))
			{
				using (IOSFileStream fs = fileService.OpenRead(path))
				{
					Image image = Image.FromStream(fs);
					using (Stream s = IFileConsumerHelper.Create(storage))
					{
						image.Save(s, System.Drawing.Imaging.ImageFormat.Png);
						return true;
					}
				}
			}
			return false;
		}

		public Image GetThumbnailImage(Size resolution)
		{
			AFCFileService fileService = owner.Thread.Owner.Device.FileManager.FileService;
			if (fileService != null && fileService.FileExists(PreviewPath))
			{
				// Image.FromStream needs its stream for as long as the image lives, so the bytes
				// are copied into memory and then into a new Bitmap. The returned image then stays
				// valid after both streams are closed.
				using (MemoryStream ms = new MemoryStream())
				{
					using (IOSFileStream fs = fileService.OpenRead(PreviewPath))
					{
						StreamHelper.CopyTo(fs, ms);
						ms.Position = 0;
						using (Image image = Image.FromStream(ms))
						{
							return new Bitmap(image);
						}
					}
				}
			}
			else if (File.Exists(LocalPath))
			{
				// From the local file, only images and videos give a thumbnail; any other media
				// type falls through and returns null.
				switch (MediaType)
				{
					case MediaType.Image:
					case MediaType.Video:
						FileMediaHelper helper = new FileMediaHelper(LocalPath);
						return helper.GetThumbnailImage(resolution);
				}
			}
			return null;
		}
		#endregion

		public ViberMsgItem KikItem
		{
			get
			{
				return owner;
			}
		}

		#region IAttachment2 成员

		IAttachmentData IAttachment2.Data
		{
			get { return Data; }
		}

		TimeSpan IAttachment2.Duration
		{
			get { return Duration; }
		}

		#endregion
	}
}
