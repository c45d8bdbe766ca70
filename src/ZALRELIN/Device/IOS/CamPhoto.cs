/*
 * Camera-roll photo: wraps an existing record and adds the CameraRoll flag to its attributes.
 */
using ZALRELIN.Device.Base.Photos;

namespace ZALRELIN.Device.IOS
{
    internal class CamPhoto : Photo
    {
        public CamPhoto(PhotoFolder folder, IOSPhotoRecord photoInfo)
            : base(folder, photoInfo)
        {
            this.Attributes |= MediaAttributes.CameraRoll;
        }
    }
}
