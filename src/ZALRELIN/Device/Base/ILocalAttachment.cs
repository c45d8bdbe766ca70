namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Gives the record of a local attachment whatever its record type, so one attachment can be
    /// assigned from another.
    /// </summary>
    public interface ILocalAttachment
    {
        BaseAttachmentRecord AttachmentRecord { get; }
    }
}
