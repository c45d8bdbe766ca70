using System.Collections;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The media categories a device library supports.
    /// </summary>
    public interface IMediaCategoryList : ICollection
    {
        bool Contains(IMediaCategory value);

        IMediaCategory this[int index] { get; }
    }
}
