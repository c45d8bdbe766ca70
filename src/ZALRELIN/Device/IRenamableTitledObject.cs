namespace ZALRELIN.Device
{
    /// <summary>
    /// An item whose title can be changed.
    /// </summary>
    public interface IRenamableTitledObject
    {
    }
}
