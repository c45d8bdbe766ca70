/*
 * Playlist type for the WM6 sync that adds no state of its own: both constructors pass straight
 * through to APF, and IGB narrows the base sync owner to WM6PlaylistSync by cast.
 */
namespace A
{
    internal class WM6Playlist : APF, BFI, MXH, LXH, JXH, IXH, GXH, FXH, HXH, FWH, GHK, KXH, OXH, VBI
    {
        public WM6Playlist(WM6PlaylistSync playlistSync, string name, ZALRELIN.Device.MediaCategoryType category)
            : base(playlistSync, name, category)
        {
        }

        public WM6Playlist(WM6PlaylistSync playlistSync, APF.MediaRecord record)
            : base(playlistSync, record)
        {
        }

        public new WM6PlaylistSync IGB
        {
            get
            {
                return (WM6PlaylistSync)base.IGB;
            }
        }
    }
}
