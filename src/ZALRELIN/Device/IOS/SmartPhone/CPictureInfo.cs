/*
 * Holds one contact's picture as ContactDB reads it from the image database: the full-size image
 * bytes with their crop rectangle, and the thumbnail bytes. ContactDB.GetPicture builds it from a
 * joined row, and EditPicture reads every property back to update both image tables. The crop
 * values and the full-size data can be changed in place before the object is passed to
 * EditPicture; the contact id and the thumbnail are fixed at construction.
 */
namespace ZALRELIN.Device.IOS.SmartPhone
{
    #region IPicture Implements
    class CPictureInfo : IPictureInfo
    {
        int _id;
        byte[] _fullpicturedata;
        int _cropx;
        int _cropy;
        int _width;
        byte[] _smallpictruedata;
        /// <summary>
        /// Both arrays are kept as the references passed in, so later changes to the caller's
        /// arrays show through here. Either may be null when the database column holds no blob.
        /// </summary>
        public CPictureInfo(int id,byte[] fulldata,int cropx,int cropy,int width,byte[] smallpicturedata)
        {
            _id = id;
            _fullpicturedata = fulldata;
            _cropx = cropx;
            _cropy = cropy;
            _width = width;
            _smallpictruedata = smallpicturedata;
        }
        #region IPictureInfo Members

        public int ConatctId
        {
            get { return _id; }
        }

        public byte[] FullSizePictureData
        {
            get
            {
                return _fullpicturedata;
            }
            set
            {
                _fullpicturedata = value;
            }
            
        }

        public int CropX
        {
            get
            {
                return _cropx;
            }
            set
            {
                _cropx = value;
            }
            
        }

        public int CropY
        {
            get
            {
                return _cropy;
            }
            set
            {
                _cropy = value;
            }
            
        }

        public int CropWidth
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
            }
        }

        public byte[] ThumbnailImageData
        {
            get { return _smallpictruedata; }        
        }

        #endregion
    }

    #endregion
}
