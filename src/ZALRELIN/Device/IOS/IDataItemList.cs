using System.Collections;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A list of data items that can be walked without knowing their type.
    /// </summary>
    public interface IDataItemList : IEnumerable
    {
    }
}
