/*
 * Exposes a contact's photo bytes through the picture interface. Only the full-size data is kept:
 * the thumbnail returns the same array, and the crop values always read 0 while their setters do
 * nothing.
 */
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public partial class LocalContactDB
    {
        public class Picture : DataRecord , IPictureInfo
        {
            int m_ContactId;
            byte[] full_size_picture_data;
            /// <summary>
            /// The array is kept as given, not copied, so later changes to it show through
            /// FullSizePictureData and ThumbnailImageData.
            /// </summary>
            public Picture(int contactId ,byte[] pictureDate)
            {
                this.m_ContactId = contactId;
                this.full_size_picture_data = pictureDate;
            }

           
            #region IPictureInfo 成员

            public int ConatctId
            {
                get { return this.m_ContactId; }
            }

            public byte[] FullSizePictureData
            {
                get
                {
                    return this.full_size_picture_data;
                }
                set
                {
                    this.full_size_picture_data = value;
                }
            }

            public int CropX
            {
                get
                {
                    return 0;
                }
                set
                {
                }
            }

            public int CropY
            {
                get
                {
                    return 0;
                }
                set
                {
                }
            }

            public int CropWidth
            {
                get
                {
                    return 0;
                }
                set
                {
                }
            }

            public byte[] ThumbnailImageData
            {
                get { return this.full_size_picture_data; }
            }

            #endregion
        }
    }
}
