namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Attachment of a Kik message; its file is kept in the Kik content folder and copied like
    /// any local attachment.
    /// </summary>
    public abstract class BaseKikAttachment<TRecord> : BaseLocalAttachment<TRecord>
        where TRecord : BaseAttachmentRecord, new()
    {
        protected BaseKikAttachment()
        {
        }

        protected BaseKikAttachment(TRecord record)
            : base(record)
        {
        }
    }
}
