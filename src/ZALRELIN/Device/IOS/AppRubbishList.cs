/*
 * Holds an app's rubbish items and finds one by identifier; its size and count totals are stored
 * values set by callers, not sums over the items.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
    public class AppRubbishList : List<IAppRubbish>, IAppRubbishList
    {
        private long _TotalSize;
        private long _TotalCount;
        public AppRubbishList()
        {

        }

        /// <summary>
        /// Linear scan that casts each element to AppRubbishItem and returns the first exact,
        /// case-sensitive match, or null.
        /// </summary>
        public IAppRubbish Find(string indentifier)
        {
            foreach (AppRubbishItem app in this)
            {
                if (app.Indentifier == indentifier)
                    return app;
            }

            return null;
        }

        public long TotalSize
        {
            get { return _TotalSize; }
            set { _TotalSize = value; }
        }

        public long TotalCount
        {
            get { return _TotalCount; }
            set { _TotalCount = value; }
        }
    }
}
