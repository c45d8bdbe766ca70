namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Gives the record of a chat thread whatever its record type, so lists can sort and find
    /// threads and one thread can be assigned from another.
    /// </summary>
    public interface IBaseMsgThread
    {
        BaseMsgThreadRecord ThreadRecord { get; }
    }
}
