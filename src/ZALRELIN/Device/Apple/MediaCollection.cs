/*
 * Holds one device's media items and exposes them through IMediaCollection, with the explicit
 * interface members forwarding to the inherited list. Lookups by id or by location are linear
 * scans that return the first match or null. CreateItem builds an item bound to the same device
 * and appends it, so it is found by later lookups.
 */
namespace ZALRELIN.Device.Apple
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using ZALRELIN.Device;

    internal class MediaCollection : DataItemList<MediaItem, IMediaItem>, IMediaCollection, ICollection, IEnumerable
    {
        private PhysicalDevice device;

        public MediaCollection(PhysicalDevice device)
        {
            this.device = device;
        }

        IMediaItem IMediaCollection.GetItem(object id)
        {
            // The object id is unboxed straight to long, so a boxed value of any other type, such
            // as an int, throws InvalidCastException. MediaItem's IDeviceFileAccess.Id boxes a
            // long, so values taken from it pass.
            return this.GetItem((long)id);
        }

        public MediaItem GetItem(long id)
        {
            foreach (IMediaItem item in this)
            {
                MediaItem item2 = (MediaItem)item;
                if (item2.Id == id)
                {
                    return item2;
                }
            }
            return null;
        }

        public IMediaItem GetItemByLocation(string location)
        {
            foreach (MediaItem item in this)
            {
                // string.Compare is case-sensitive and culture-aware here. A null location matches
                // only an item whose Location is also null.
                if (string.Compare(item.Location, location) == 0)
                {
                   return item;
                }
            }
            return null;
        }

        public IMediaItem CreateItem(string title, MediaCategoryType type)
        {
            // The item is built for this collection's device, so it receives the same category
            // fallback as any MediaItem created with that device.
            MediaItem item = new MediaItem(this.device, title, type);
            base.Add(item);
            return item;
        }

        public PhysicalDevice Device
        {
            get
            {
                return  this.device;
            }
        }

        bool IMediaCollection.Contains(IMediaItem item)
        {
            return base.Contains(item);
        }

        void IMediaCollection.Clear()
        {
            base.Clear();
        }

        bool IMediaCollection.Remove(IMediaItem item)
        {
            return base.Remove(item);
        }

        void IMediaCollection.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IMediaItem IMediaCollection.this[int index]
        {
            get
            {
                return base[index];
            }
        }
    }
}
