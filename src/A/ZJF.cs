/*
 * Keeps the bookmark list for an XJF and tracks the largest id seen in maxId, so new bookmarks get
 * the next id. Lookups by id or URL scan the list and return the first match. OHB and PHB use
 * those lookups to convert between each item's NHB value and its TS id over ps.SS. Loading uses
 * EKF with OnLoadCompleted combined ahead of the caller's handler. Saving builds an RUK with one
 * HKF per changed item. Both commands are handed to ps.OHB.
 */
using System;

using ZALRELIN.Device;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Multimedia;
using ZALRELIN.IO;

namespace A
{
    /// <summary>
    /// 书签。
    /// </summary>
    internal class ZJF : DataItemList<YJF, AWH>, ZVH, EHK, CHK, VGK, BHK, HWH
    {
        private XJF ps;
        /// <summary>
        /// Raised by OnAddItem whenever an added item's TB is larger; nothing in this class lowers
        /// it.
        /// </summary>
        private int maxId;

        #region 构造

        internal ZJF(XJF ps)
        {
            this.ps = ps;
        }

        #endregion


        #region 内部

        /// <summary>
        /// 清理。
        /// </summary>
        internal void NHB()
        {
            // Resets the state to NotInit and empties the list; maxId keeps its value.
            this.state = ZGK.NotInit;

            this.ListClear();
        }

        protected override void OnAddItem(YJF item)
        {
            base.OnAddItem(item);
            if (item.TB > this.maxId)
            {
                this.maxId = item.TB;
            }
        }

        #endregion


        #region API

        public AWH I(string title, string url, int order, BWH itemType)
        {
            // 创建条目实例。
            YJF bookmark = new YJF(this.ps, title, url, order, itemType);
            // XS takes the count before the add, which is the new item's position at the end. TB
            // is set after Add, so OnAddItem sees the item before it has its id. Example: maxId 7
            // gives the new bookmark TB 8 and maxId 8, and unchecked lets int.MaxValue wrap to
            // int.MinValue instead of throwing.
            bookmark.XS = this.Count;

            // 添加项目。
            this.Add(bookmark);

            // 设置标识符。
            bookmark.TB = this.maxId = unchecked(this.maxId + 1);

            // 返回添加的项目。
            return bookmark;
        }


        /// <summary>
        /// 按标识符获取项目。
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public AWH OD(int id)
        {
            // Returns the first item with a matching TB, or null if none matches.
            foreach (YJF info in this)
            {
                if (info.TB == id)
                {
                    return info;
                }
            }
            return null;
        }

        /// <summary>
        /// 按地址获取项目。
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public YJF OD(string url)
        {
            foreach (YJF info in this)
            {
                // Matching goes through ZZF.I on MT, and the first match wins.
                if (ZZF.I(info.MT, url))
                {
                    return info;
                }
            }
            return null;
        }

        public string NHB(int id)
        {
            foreach (YJF info in this)
            {
                if (info.TB == id)
                {
                    return info.MT;
                }
            }
            return null;
        }

        /// <summary>
        /// A null or empty url, or no match, gives 0.
        /// </summary>
        public int OHB(string url)
        {
            if (String.IsNullOrEmpty(url) == false)
            {
                YJF bookmark = this.OD(url);
                if (bookmark != null)
                {
                    return bookmark.TB;
                }
            }
            return 0;
        }

        public void OHB()
        {
            // Iterates ps.SS rather than this list, and writes 0 into TS when NHB matches no
            // bookmark.
            foreach (YJF item in this.ps.SS)
            {
                item.TS = this.OHB(item.NHB);
            }
        }

        public void PHB()
        {
            foreach (YJF item in this.ps.SS)
            {
                // Reverse of OHB: NHB becomes null when no bookmark has TS as its id.
                item.NHB = this.NHB(item.TS);
            }
        }

        public AGK Z(SyncCompletedHandler completed, object pra)
        {
            NBF syncState = this.NHB(completed, pra);
            this.ps.OHB(syncState);
            return syncState;
        }

        /// <summary>
        /// OnLoadCompleted comes first in the combined delegate, so SyncState is updated before the
        /// caller's handler runs.
        /// </summary>
        public NBF NHB(SyncCompletedHandler completed, object pra)
        {
            // 创建同步对象。
            EKF syncState = new EKF(this.ps, (SyncCompletedHandler)Delegate.Combine(new SyncCompletedHandler(this.OnLoadCompleted), completed), pra);
            return syncState;
        }

        private void OnLoadCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == IHK.Success)
            {
                this.state = ZGK.Loaded;
            }
            else
            {
                this.state = ZGK.FauledToLoad;
            }
        }

        public AGK AB(SyncCompletedHandler completed, object pra)
        {
            return this.AB(completed, null, pra);
        }

        public AGK AB(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object pra)
        {
            ITK command = this.AF(completed, itemCompleted, pra);
            this.ps.OHB(command);
            return command;
        }

        public ITK AF(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object pra)
        {
            RUK command = new RUK(completed, pra);

            // One HKF per changed item, in GetChanges order, all sharing itemCompleted and pra.
            YJF[] changes = this.GetChanges();
            for (int index = 0; index < changes.Length; index++)
            {
                YJF item = changes[index];
                command.VF(new HKF(item, itemCompleted, pra));
            }

            return command;
        }

        #endregion


        #region ISS

        public DHK BB
        {
            get { return DHK.ItemList; }
        }

        #endregion

        #region ISP

        private ZGK state;

        public ZGK SyncState
        {
            get { return this.state; }
            // The setter is internal, so other code in the assembly can set the state directly.
            internal set { this.state = value; }
        }

        public AHK CB
        {
            get { return AHK.Library; }
        }

        #endregion


        #region ZVH 成员

        void ZVH.RemoveAt(int index)
        {
            this.RemoveAt(index);
        }

        void ZVH.Clear()
        {
            this.Clear();
        }

        AWH ZVH.get_SN(int index)
        {
            return this[index];
        }

        #endregion


        #region IV

        int VGK.SyncVersion
        {
            get { return base.SyncVersion; }
        }

        #endregion
    }
}
