/*
 * Keeps the albums of one iOS device and finds them by numeric id or by exact name. The explicit
 * IAlbumList members pass straight through to the DataItemList base. Add builds each new IOSAlbum
 * with the device given to the constructor, so albums created through this list share that device.
 */
namespace WPMF.iOS.Device
{
    using ZALRELIN.Device;
    using System;
    using System.Collections;
    using System.Collections.Generic;

    internal class IOSAlbumList : DataItemList<IOSAlbum, IAlbum>, IAlbumList, ICollection, IEnumerable
    {
        private IIOSDevice _IOSDevice;

        public IOSAlbumList(IIOSDevice iosDevice)
        {
            this._IOSDevice = iosDevice;
        }

        /// <summary>
        /// Unboxes the id to long, so a boxed int or any other non-long id throws
        /// InvalidCastException instead of returning null.
        /// </summary>
        IAlbum IAlbumList.GetAlbum(object id)
        {
            return this.GetAlbum((long)id);
        }

        public IOSAlbum GetAlbum(long id)
        {
            // Linear scan that returns the first album with a matching Id, or null when none
            // matches.
            foreach (IOSAlbum album in (IEnumerable<IAlbum>)this)
            {
                if (album.Id == id)
                {
                    return album;
                }
            }
            return null;
        }

        public IAlbum GetAlbum(string name)
        {
            foreach (IOSAlbum album in (IEnumerable<IAlbum>)this)
            {
                // string.Compare without options is case-sensitive and culture-aware. Two null
                // strings compare as equal, so a null name can match an album whose name is null.
                if (string.Compare(album.Name, name) == 0)
                {
                    return album;
                }
            }
            return null;
        }

        public IAlbum Add(string name)
        {
            // An album added by name alone defaults to the Audio category.
            return this.Add(name, MediaCategoryType.Audio);
        }

        public IAlbum Add(string name, MediaCategoryType category)
        {
            IOSAlbum item = new IOSAlbum(this._IOSDevice, name, category);
            base.Add(item);
            return item;
        }

        bool IAlbumList.Contains(IAlbum album)
        {
            return base.Contains(album);
        }

        void IAlbumList.Clear()
        {
            base.Clear();
        }

        bool IAlbumList.Remove(IAlbum album)
        {
            return base.Remove(album);
        }

        void IAlbumList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IAlbum IAlbumList.this[int index]
        {
            get
            {
                return base[index];
            }
        }

        public IIOSDevice IOSDevice
        {
            get
            {
                return this._IOSDevice;
            }
        }
    }
}
