using System;
using A;
using ZALRELIN.Device.IOS.Protocols;

namespace A
{
    class HCF : QFB
    {
        private OBF calendarSync;
        private const string ClearFailedMessage = "Couldn't clear changes on device";

        /// <summary>
        /// Starts false; only a reply with two or fewer elements sets it true.
        /// </summary>
        private bool changesCleared = false;

        public HCF(OBF res, BKK eh, object userState)
            : base(res.GZ.PC, eh, userState)
        {
            calendarSync = res;
        }

        protected override bool I(object state)
        {
            bool isOk = false;

            LFB opener = base.UF;

            if (opener.AB())
            {
                using (MFB ctx = opener.EB)
                {
                    GLJ sql = ctx.GB;

                    PFB fn = new QFB.PFB(opener, sql, new BKK(this.OnClearResponse), DOF.I);

                    isOk = KE(fn);

                }
            }

            // Because && short-circuits, base.I runs only after the clear was confirmed and the
            // send succeeded.
            return changesCleared && isOk && base.I(state);
        }

        private void OnClearResponse(object state, CKK e)
        {
            if (e.IB == AKK.EB)
            {
                JLJ obj = e.WB as JLJ;
                if (obj != null)
                {
                    GLJ ret = obj.I;
                    // GLJ is cast to ArrayList; a reply with more than two elements is not treated
                    // as a clear, and changesCleared stays false whatever its third element says.
                    if (((System.Collections.ArrayList)ret).Count > 2)
                    {
                        string objStr = ((System.Collections.ArrayList)ret)[2].ToString();

                        if (objStr.Equals("ITUNES_SYNC"))
                        {
                            changesCleared = false;
                        }


                    }
                    else
                    {
                        // Local records are emptied only after the device confirms, keeping RD and
                        // QD in step with the device.
                        changesCleared = true;

                        calendarSync.RD.ListClear();
                        calendarSync.QD.ListClear();
                    }
                }
            }
        }
    }
}
