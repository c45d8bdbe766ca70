using System.Collections.Generic;

using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device;
using ZALRELIN.IO;
using ZALRELIN.Device.IOS.Protocols.Data;
using ZALRELIN.Device.IOS;

namespace A
{
    /// <summary>
    /// 设置书签。
    /// </summary>
    internal partial class GKF : NBF
    {
        private XJF book;
        private ICollection<HKF> changed;
        private Dictionary<object, YJF> newItems = new Dictionary<object, YJF>();

        public GKF(XJF book, SyncCompletedHandler completed, object pra)
            : base(book.PS.VC, completed, pra)
        {
            this.book = book;
        }


        public void VF(YJF item)
        {
            // Keyed by TB, so queuing an item whose TB is already present replaces the earlier
            // entry instead of duplicating it.
            this.newItems[item.TB] = item;
        }

        public void VF(ICollection<HKF> changes)
        {
            this.changed = changes;
            foreach (HKF change in changes)
            {
                // Changes whose VF is not a YJF queue nothing, but they stay in changed and still
                // get ZE in HB.
                if ((change.VF as YJF) != null)
                {
                    this.VF((YJF)change.VF);
                }
            }
        }

        protected override void HB(SyncCompletedEventArgs e)
        {
            // Every change is cast to KTK, so a change that is not a KTK throws
            // InvalidCastException here.
            if (this.changed != null)
            {
                // 标记结束。
                foreach (HKF change in this.changed)
                {
                    ((KTK)change).ZE(e);
                }
            }

            base.HB(e);
        }


        protected override bool I(object pra)
        {
            // 加载书签项目。
            bool done = true;

            // 书签命令。
            JBF beginCom = base.VF;
            if (beginCom.BB())
            {
                // 使用语句以保证结束同步数据。
                using (KBF book = beginCom.GB)
                {
                    done = done & this.AddNewItems(base.VF, book);
                }
            }

            return done && base.I(pra);
        }

        private bool AddNewItems(JBF beginCom, KBF book)
        {
            // With nothing queued, no request is sent and true is returned.
            bool done = true;
            // 创建添加。
            if (this.newItems.Count > 0)
            {
                TQK newData = this.VF();
                MBF addCom = new MBF(beginCom, book.BB(newData, XZF.I(0)),
                    this.VF, WZF.I);
                done = done & this.UE(addCom);
            }
            return done;
        }


    }


}
