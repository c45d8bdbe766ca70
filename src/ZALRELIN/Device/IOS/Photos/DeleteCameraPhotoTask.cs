/*
 * Wraps one photo as a delete item and removes it from the device over WIA or WPD, recording the
 * outcome in IsSuccess. The caller decides which route to use.
 */
using System;
using System.Collections.Generic;
using System.Windows.WIA;
using System.Windows.WPD;

using ZALRELIN.Common;
using ZALRELIN.Conversion;

namespace ZALRELIN.Device.IOS.Photos
{
    class DeleteCameraPhotoTask : SyncItemAsyncTask
    {

        public DeleteCameraPhotoTask(Photo photoItem, SyncItemCompletedHandler itemCompleted, object completeUserState)
            : base(null, null, null, completeUserState, itemCompleted, SyncItemAction.Delete, photoItem)
        {

        }       

        public bool DeleteByWia(WiaItem rootItem)
        {
            bool result = false;
            try
            {
                Photo photo = Photo;

                // Searches by the photo title and falls back to the root's own name lookup when
                // the helper finds nothing.
                IWiaItem item = WIAHelper.FindItem(rootItem.InnerItem, photo.Title);
                if (item == null)
                    item = rootItem.InnerItem.FindItemByName(0, photo.Title);
                // The item is deleted only when its size equals the photo's recorded size, so a
                // same-named file of another size is left alone. A size mismatch or a thrown error
                // gives false.
                if (item != null && new WiaItem(item).ItemSize == photo.Size)
                {
                    item.DeleteItem(0);
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Loger.Write("Delete Photo by Wia Error: ", ex);
            }
            this.IsSuccess = result;
            return result;
        }

        public bool DeleteByWpd(WpdObject rootItem, Dictionary<string,string> dict)
        {
            bool result = false;
            try
            {
                result = PortableDeviceHelper.DeleteItem(rootItem, Photo.FileName, dict);
                if (Photo.IsLivePhoto)
                {
                    // For a live photo, both the still and its companion file must be removed for
                    // a true result.
                    result &= PortableDeviceHelper.DeleteItem(rootItem, Photo.LivePhotoName, dict);
                }
                // Set only when no exception occurs. On an exception the method returns false and
                // IsSuccess keeps its earlier value.
                this.IsSuccess = result;
            }
            catch (Exception ex)
            {
                Loger.Write("Delete Camera photo by Wpd error: ", ex);
            }

            return result;

        }
        public Photo Photo
        {
            get { return (Photo)this.DataItem; }
        }
    }
}
