namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A text message with its attributed body (the archived rich text of an iMessage).
    /// </summary>
    public interface IIOSSmsItem2
    {
        byte[] AttributedBody { get; }
    }
}
