namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Gives the record of a chat message whatever its record type, so lists can sort messages
    /// and one message can be assigned from another.
    /// </summary>
    public interface IBaseMsgItem
    {
        BaseMsgRecord MsgRecord { get; }
    }
}
