using System.Collections;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The media categories a library offers, in display order.
    /// </summary>
    internal interface IMediaLibraryGroupCollection : ICollection
    {
        MediaLibraryGroup this[int index] { get; }

        bool Contains(MediaLibraryGroup group);
    }
}
