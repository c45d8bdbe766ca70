using System;
using System.Collections.Generic;

namespace A
{
    internal class DQF : ZTB
    {
        public DQF(BWF item, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state)
            : base(null, null, null, state, itemCompleted, JHK.Normal, item)
        {
        }

        public bool Apply(JAE library)
        {
            bool flag = false;
            try
            {
                BWF item = this.Item;
                TAE entry = HAE.I(library.I, item.Title);
                if (null == entry)
                {
                    // With no entry for the title, one is requested through EB(0, title). If that
                    // also gives null, the method reports false.
                    entry = library.I.EB(0, item.Title);
                }
                if (null != entry)
                {
                    JAE wrapped = new JAE(entry);
                    if (wrapped.I == item.QB)
                    {
                        entry.BB(0);
                        flag = true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                VPK.Z(VZF.I(29354), ex);
            }
            // Set after the catch, so base.WF is written even when an exception occurred.
            base.WF = flag;
            return flag;
        }

        public bool Apply(BAE store, Dictionary<string, string> paths)
        {
            bool flag = false;
            try
            {
                flag = ZZD.I(store, this.Item.KB, paths);
                if (this.Item.LEB)
                {
                    // &= still calls ZZD.I for MEB but keeps a false result from KB.
                    flag &= ZZD.I(store, this.Item.MEB, paths);
                }
                base.WF = flag;
            }
            catch (System.Exception ex)
            {
                // An exception leaves base.WF unchanged, because the assignment sits inside the
                // try, and the method returns false.
                VPK.Z(VZF.I(29409), ex);
            }
            return flag;
        }

        public BWF Item
        {
            get
            {
                return (BWF)base.VF;
            }
        }
    }
}
