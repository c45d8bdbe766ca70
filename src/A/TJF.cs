/*
 * Reads one record for a single OJF through a JZE reader and stores a value from it in the item's
 * v field; the task returns true even when nothing is read.
 */
namespace A
{
    using IOSConnection;
    using WUL;
    using ZALRELIN.Device.IOS;

    internal class TJF : ITK
    {
        private OJF application;

        public TJF(OJF application, ZALRELIN.Device.SyncCompletedHandler completed, object state)
            : base(completed, state)
        {
            this.application = application;
        }

        protected override bool I(object state)
        {
            TQK record = default(TQK);
            using (JZE reader = new JZE(application.IGB.PS.VC))
            {
                if (((QBF)reader).BB())
                {
                    // v is assigned only when all three calls succeed and the record is non-null;
                    // otherwise it keeps its previous value.
                    if (reader.DB(application.WC) && ((QBF)reader).DB(ref record) && record != null)
                    {
                        // HAG.I(0) is the fallback argument passed to KB.
                        application.v = record.KB(VZF.I(888), HAG.I(0));
                    }
                }
            }
            return true;
        }
    }
}
