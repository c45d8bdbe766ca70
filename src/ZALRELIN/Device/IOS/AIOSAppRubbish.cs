/*
 * Tracks one app's junk files in three lists (cache, cookie, temp) and reports totals and
 * not-ignored "normal" figures by summing the lists on each read. SetListIgnoreType stamps an
 * ignore type on one list or on all three, and returns what it counted as normal. Ignore and
 * CancelIgnore pass the item, its owning AppRubbishList and the device to a decorator. The lists
 * start empty and can be replaced through the Set methods. IgnoreChange carries the size and count
 * back to the caller.
 */
namespace ZALRELIN.Device.IOS
{
    public class AppRubbishItem : AppItemInfo,IAppRubbish
    {
        private long _TotalSize;
        private int _TotalCount;
        private SmartDevice _device;
        private AppRubbishList _appList;
        private long _NormalSize = 0;
        private int _NormalCount = 0;
        private RubbishFileList _cacheList;
        private RubbishFileList _cookleList;
        private RubbishFileList _tmplist;
        public AppRubbishItem(AppRubbishList appList,SmartDevice device)
        {
            _appList = appList;
            _device = device;
            _NormalCount = 0;
            _NormalSize = 0;
            _cacheList = new RubbishFileList();
            _cookleList = new RubbishFileList();
            _tmplist = new RubbishFileList();
        }

        /// <summary>
        /// This property and the three below recompute their sum from the lists on each read and
        /// store it in the field, so a value given to a setter lasts only until the next read.
        /// </summary>
        public long TotalSize
        {
            get
            {
                _TotalSize = _cacheList.TotalFileSize
                    +_cookleList.TotalFileSize
                    + _tmplist.TotalFileSize;

                return _TotalSize;
            }
            set
            {
                _TotalSize = value;
            }
        }

        public int TotalCount
        {
            get
            {
                _TotalCount = _cacheList.TotalCounts
                    + _cookleList.TotalCounts
                    + _tmplist.TotalCounts;

                return _TotalCount;
            }
            set
            {
                _TotalCount = value;
            }
        }

        public long NormalSize
        {
             get
            {
                _NormalSize = _cacheList.NormalSize
                    + _cookleList.NormalSize
                    + _tmplist.NormalSize;

                return _NormalSize;
            }
            set
             {
                 _NormalSize = value;
             }
        }
        public int NormalCount
        {
            get
            {
                _NormalCount = _cacheList.NormalCount
                    + _cookleList.NormalCount
                    + _tmplist.NormalCount;
                return _NormalCount;
            }
            set
            {
                _NormalCount = value;
            }
        }

        /// <summary>
        /// Replaces the list rather than merging into it; a null argument makes the summing getters
        /// throw.
        /// </summary>
        public void SetCacheList(RubbishFileList info)
        {
            _cacheList = info;
        }
        public void SetCookieList(RubbishFileList info)
        {
            _cookleList = info;
        }
        public void SetTmpList(RubbishFileList info)
        {
            _tmplist = info;
        }

        public IRubbishFileList CacheList
        {
            get{return _cacheList;}
        }

        public IRubbishFileList CookieList
        {
            get{ return _cookleList; }
        }

        public IRubbishFileList TempList
        {
            get{ return _tmplist; }
        }

        /// <summary>
        /// Cache, Cookle and Tmp update only that list, while Any updates all three and adds the
        /// results: (10 bytes, 1) + (0, 0) + (5, 2) gives Size 15, Count 3. Any other value returns
        /// a zeroed change without touching a list.
        /// </summary>
        public IgnoreChange SetListIgnoreType(AppRubbishType type, AppIgnoreType ignoretype)
        {
            IgnoreChange change = new IgnoreChange();
            switch (type)
            {
                case AppRubbishType.Cache:
                    this._cacheList.IgnoreType = ignoretype;
                    change = SetListIgnoreType(_cacheList, ignoretype);
                    break;
                case AppRubbishType.Cookle:
                    this._cookleList.IgnoreType = ignoretype;
                    change = SetListIgnoreType(_cookleList, ignoretype);
                    break;
                case AppRubbishType.Tmp:
                    this._tmplist.IgnoreType = ignoretype;
                    change = SetListIgnoreType(_tmplist, ignoretype);
                    break;
                case AppRubbishType.Any:
                    _cookleList.IgnoreType = ignoretype;
                    _cacheList.IgnoreType = ignoretype;
                    _tmplist.IgnoreType = ignoretype;
                    IgnoreChange changeOne = SetListIgnoreType(_cacheList, ignoretype);
                    IgnoreChange changeTwo = SetListIgnoreType(_cookleList, ignoretype);
                    IgnoreChange changeThree = SetListIgnoreType(_tmplist, ignoretype);
                    change.Size = changeOne.Size + changeTwo.Size +changeThree.Size;
                    change.Count = changeOne.Count + changeTwo.Count + changeThree.Count;
                    break;
                default:
                    break;
            }

            return change;
        }

        /// <summary>
        /// A new decorator is built on each call and its result is returned as is; CancelIgnore
        /// follows the same path.
        /// </summary>
        public bool Ignore(AppRubbishType type)
        {
            SetIgnoreAppRubbishDecorator dec = new SetIgnoreAppRubbishDecorator(_device);
            return dec.SetIgnoreAppRubbish(_appList, this, type);
        }

        public bool CancelIgnore(AppRubbishType type)
        {
            SetIgnoreAppRubbishDecorator dec = new SetIgnoreAppRubbishDecorator(_device);
            return dec.CancelIgnoreAppRubbish(_appList, this, type);
        }

        /// <summary>
        /// Counts a file as normal when its old type differs from the new one and is not Mask, then
        /// stamps the new type on every file. For example, sizes 10, 20 and 30 whose old types
        /// differ, already match, and are Mask give NormalCount 1 and NormalSize 10, and all three
        /// end with the new type. An empty list is skipped, so its previous NormalCount and
        /// NormalSize are returned unchanged.
        /// </summary>
        private IgnoreChange SetListIgnoreType(RubbishFileList list,AppIgnoreType ignoretype)
        {
            IgnoreChange change = new IgnoreChange();
            if (list.Count > 0)
            {
                list.NormalCount = 0;
                list.NormalSize = 0;
                // foreach casts each element to RubbishFileInfo, so any other IRubbishFileInfo in
                // the list throws InvalidCastException.
                foreach (RubbishFileInfo info in list)
                {
                    // The old type must be read here, before the assignment below overwrites it,
                    // or no file would count as changed.
                    if (info.IgnoreType != ignoretype
                        && info.IgnoreType != AppIgnoreType.Mask)
                    {
                        list.NormalSize += info.FileSize;
                        list.NormalCount++;
                    }
                    info.IgnoreType = ignoretype;
                }
            }
            change.Count = list.NormalCount;
            change.Size = list.NormalSize;
            return change;
        }
    }

    /// <summary>
    /// 忽略选项修改返回
    /// </summary>
    public class IgnoreChange
    {
        /// <summary>
        /// 发生变化的文件的大小
        /// </summary>
        public long Size;
        /// <summary>
        /// 发生变化的文件的个数
        /// </summary>
        public int Count;
        /// <summary>
        /// Starting at zero means an unmatched rubbish type reports no change.
        /// </summary>
        public IgnoreChange()
        {
            Size = 0;
            Count = 0;
        }
    }
}
