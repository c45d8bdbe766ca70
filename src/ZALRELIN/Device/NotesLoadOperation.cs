using ZALRELIN.Device.Messages;
using ZALRELIN.Device.Protocols;
using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Downloads, then reads the notes database. Progress is split 95% and 5%.
    /// </summary>
    internal class NotesLoadOperation : ITK
    {
        private HOF owner;
        private bool forceDownload;

        public NotesLoadOperation(HOF owner, bool forceDownload,
            SyncCompletedHandler completedHandler, object asyncState)
            : base(completedHandler, asyncState)
        {
            this.owner = owner;
            this.forceDownload = forceDownload;
        }

        protected override bool I(object asyncState)
        {
            NotesDatabaseDownloadOperation op = new NotesDatabaseDownloadOperation(owner, forceDownload, null, WZF.I);
            bool result = UE((AGK)op, 0.95);
            ZF();
            if (result)
            {
                // The read runs only if the download succeeded; it uses the path the download
                // resolved.
                result = UE((AGK)new NotesDatabaseReadOperation(owner, op.FileName), 0.05);
            }
            return result && base.I(asyncState);
        }
    }
}
