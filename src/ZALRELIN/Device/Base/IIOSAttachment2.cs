namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// An attachment with the uniform type identifier of its file.
    /// </summary>
    public interface IIOSAttachment2
    {
        string Uti { get; }
    }
}
