/*
 * Keeps a RingtoneManager's ringtones and offers lookups by numeric id or by file path, plus
 * adding a ringtone by file name. Lookups scan the list in order and return the first match or
 * null.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
    class RingtoneList : DataItemList<Ringtone, IRingtone>, IRingtoneList
    {
        RingtoneManager owner;
        #region constructor
        public RingtoneList(RingtoneManager owner)
        {
            this.owner = owner;
        }
        #endregion

        #region IRingtoneList members
        /// <summary>
        /// The boxed id must be a long. Unboxing a boxed int or any other type throws
        /// InvalidCastException.
        /// </summary>
        IRingtone IRingtoneList.Find(object id)
        {
            return Find((long)id);
        }

        public Ringtone Find(long id)
        {
            using (IEnumerator<IRingtone> enumerator = GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Ringtone ringtone = (Ringtone)enumerator.Current;
                    if (ringtone.Id == id)
                        return ringtone;
                }
            }
            return null;
        }

        /// <summary>
        /// string.Compare here is case-sensitive and culture-aware, and two null paths count as
        /// equal.
        /// </summary>
        public IRingtone Find(string path)
        {
            using (IEnumerator<IRingtone> enumerator = this.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    IRingtone ringtone = enumerator.Current;
                    if (string.Compare(ringtone.Path, path) == 0)
                        return ringtone;
                }
            }
            return null;
        }

        public IRingtone Add(string fileName)
        {
            // A name given without a category defaults to MediaCategoryType.Ringtone.
            return Add(fileName, MediaCategoryType.Ringtone);
        }

        public IRingtone Add(string destFileName, MediaCategoryType category)
        {
            Ringtone it = new Ringtone(this.owner, destFileName, category);
            base.Add(it);
            return it;
        }
        #endregion

        public RingtoneManager Owner
        {
            get { return this.owner; }
        }
    }
}
