/*
 * Describes an album: editable title, read-only id, photo count, category and kind.
 */
namespace ZALRELIN.Device.IOS
{
    public interface IAlbumInfo
    {
        string Title { get; set; }

        int Id { get; }

        int PhotoCount { get; }

        AlbumCategory Category { get; }

        AlbumKind Kind { get; }
    }
}
