/*
 * Loads the bookmark library in two steps. CKF first makes sure a local copy of the file exists,
 * with 0.95 passed to UE. Only if that succeeds does BKF read the file from CKF.FilePath, with
 * 0.05 passed. The result also requires base.I.
 */
using ZALRELIN.Device;
using ZALRELIN.IO;


namespace A
{
    /// <summary>
    /// 加载书签库命令。
    /// </summary>
    internal class DKF : ITK
    {
        private XJF book;
        private YGK state;
        public DKF(XJF book, YGK syncState, SyncCompletedHandler completed, object pra)
            : base(completed, pra)
        {
            this.book = book;
            this.state = syncState;
        }


        protected override bool I(object pra)
        {
            CKF cF = new CKF(this.book, this.state, null, WZF.I);
            bool done = this.UE(cF, 0.95);

            this.ZF();

            if (done)
            {
                BKF dF = new BKF(this.book, cF.FilePath);
                this.UE(dF, 0.05);
            }

            return done && base.I(pra);
        }

    }
}
