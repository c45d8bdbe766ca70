using System;
using System.Drawing;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Conversion;

namespace ZALRELIN.Device.Base.Photos
{
    /// <summary>
    /// One asset of the device photo database (or a photo made on the host), as a Photo holds it.
    /// Plain fields, so that DataItem can compare and copy it; the few properties keep the state
    /// flags in step with the values the database gives.
    /// </summary>
    public class IOSPhotoRecord
    {
        public int id;
        public string uid;
        public string cloudGuid;
        public string title;
        /// <summary>
        /// The title the database holds (ZTITLE); title falls back to the file name without
        /// extension.
        /// </summary>
        public string syntitle;
        public string filename;
        public string originalfilename;
        /// <summary>
        /// Path of the file, relative to the media root of the device (e.g. DCIM/100APPLE/IMG_0001.JPG).
        /// </summary>
        public string path;
        public string mimetype;
        public long filesize;
        /// <summary>
        /// Times in seconds since 2001-01-01 (Cocoa reference date).
        /// </summary>
        public double addeddbTime;
        public double datecreated;
        public double datemodified;
        /// <summary>
        /// PositiveInfinity when the photo has no location.
        /// </summary>
        public double latitude = double.PositiveInfinity;
        public double longitude = double.PositiveInfinity;
        public int thumbnailindex;
        public PhotoOrientation orientation;
        public StoreMedium storeMedium;
        public MediaType mediaType;
        public MediaAttributes attrs;
        public Size resolution;
        public double duration;
        public IOSPhotoStates state;
        public string burstuid;
        public string LivePhotoName;
        public string LivePhotoPath;
        private string ext;

        /// <summary>
        /// Extension of the file, without the dot. Setting it also sets the HEIF and raw flags of
        /// state, which decide whether an export converts the file.
        /// </summary>
        public string extension
        {
            get { return ext; }
            set
            {
                ext = value;
                SetState(IOSPhotoStates.PS_HEIFPhoto, !string.IsNullOrEmpty(value) && HEIF.IsHEICFileExtension(value));
                SetState(IOSPhotoStates.PS_RawPhoto, !string.IsNullOrEmpty(value) && Raw.IsRawFileExtension(value));
            }
        }

        /// <summary>
        /// The asset has a live-photo clip (LivePhotoPath).
        /// </summary>
        public bool IsLivePhoto
        {
            get { return (state & IOSPhotoStates.PS_LivePhoto) == IOSPhotoStates.PS_LivePhoto; }
            set { SetState(IOSPhotoStates.PS_LivePhoto, value); }
        }

        /// <summary>
        /// The asset was edited on the device (ZHASADJUSTMENTS).
        /// </summary>
        public bool isadjustments
        {
            get { return (state & IOSPhotoStates.PS_Mutated) == IOSPhotoStates.PS_Mutated; }
            set { SetState(IOSPhotoStates.PS_Mutated, value); }
        }

        /// <summary>
        /// Fills the record of a photo made on the host from the file it will have on the device.
        /// The attributes already set are kept.
        /// </summary>
        public void Create(int id, string uid, string path, MediaType mediaType, DateTime createTime, DateTime modifiedTime)
        {
            this.id = id;
            this.uid = uid;
            this.path = path;
            this.filename = System.IO.UnixPath.GetFileName(path);
            this.originalfilename = this.filename;
            this.title = System.IO.UnixPath.GetFileNameWithoutExtension(path);
            this.extension = System.IO.UnixPath.GetExtensionWithoutDot(path);
            this.mimetype = string.IsNullOrEmpty(this.extension) ? null : MimeTypes.MimeTypeByExtension(this.extension);
            this.mediaType = mediaType;
            this.datecreated = DateTimeUtils.ToEpoch2001(createTime);
            this.datemodified = DateTimeUtils.ToEpoch2001(modifiedTime);
            this.addeddbTime = DateTimeUtils.ToEpoch2001(DateTime.Now);
            this.storeMedium = StoreMedium.InternalStorage;
        }

        private void SetState(IOSPhotoStates flag, bool on)
        {
            if (on)
            {
                state |= flag;
            }
            else
            {
                state &= ~flag;
            }
        }
    }
}
