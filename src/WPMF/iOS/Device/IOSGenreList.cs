/*
 * Genre collection with an exact-name lookup. string.Equals compares ordinally and is
 * case-sensitive, so "Rock" and "rock" are different genres. Removal and clearing go through the
 * base ListClear, ListRemoveAt and ListRemove methods rather than Clear and Remove.
 */
namespace WPMF.iOS.Device
{
    using ZALRELIN.Device;
    using System;
    using System.Collections;
    using System.Collections.Generic;

    internal class IOSGenreList : DataItemList<IOSGenre, IGenre>, IGenreList, ICollection, IEnumerable
    {
        private List<IOSGenre> _GenreInUseList;

        public IOSGenreList()
        {
            this._GenreInUseList = new List<IOSGenre>();
        }

        IGenre IGenreList.GetGenre(string name)
        {
            return this.GetGenre(name);
        }

        public IOSGenre GetGenre(string name)
        {
            foreach (IOSGenre genre in (IEnumerable<IGenre>)this)
            {
                if (string.Equals(genre.Name, name))
                {
                    return genre;
                }
            }
            return null;
        }

        void IGenreList.Clear()
        {
            base.ListClear();
        }

        void IGenreList.RemoveAt(int index)
        {
            base.ListRemoveAt(index);
        }

        void IGenreList.Remove(IGenre genre)
        {
            // Casts to IOSGenre, so any other IGenre implementation throws InvalidCastException.
            base.ListRemove((IOSGenre)genre);
        }

        bool IGenreList.Contains(IGenre item)
        {
            return base.Contains(item);
        }

        IGenre IGenreList.this[int index]
        {
            get
            {
                return base[index];
            }
        }
    }
}
