using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Protocols;
using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device
{
    internal class NotesClearChangesOperation : NBF
    {
        private const string ERR_CLEAR_CHANGE_LIST_FAILED = "Couldn't clear changes on device";
        private HOF owner;
        
        private bool opSuccess;

        public NotesClearChangesOperation(HOF owner,
            SyncCompletedHandler completedHandler, object asyncState)
            : base(owner.PS.VC, completedHandler, asyncState)
        {
            this.owner = owner;
        }

        protected override bool I(object asyncState)
        {
            bool result = false;
            JBF op = base.VF;
            if (((QBF)op).BB())
            {
                using (KBF msgHandler = op.FB)
                {
                    RQK requestType = msgHandler.GB;
                    MBF msg = new MBF(op, requestType,
                        new SyncCompletedHandler(OnMessageCompleted), WZF.I);
                    result = base.UE((ITK)msg);
                }
            }
            return opSuccess && result && base.I(asyncState);
        }

        private void OnMessageCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == IHK.I)
            {
                VQK syncResult = e.SyncResult as VQK;
                if (syncResult != null)
                {
                    RQK requestType = syncResult.I;
                    // A reply with more than two entries sets opSuccess false when the text of its
                    // third entry equals a fixed VZF string.
                    if (requestType.Count > 2)
                    {
                        string result = requestType[2].ToString();
                        if (result.Equals(VZF.I(5292)))
                        {
                            opSuccess = false;
                        }
                    }
                    else
                    {
                        // Two or fewer entries count as success, and the owner's folder list is
                        // emptied through ListClear.
                        opSuccess = true;
                        owner.MW.ListClear();
                    }
                }
            }
        }
    }
}
