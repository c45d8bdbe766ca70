using System;

namespace Syromex.Multimedia.MetaTags
{
    /// <summary>
    /// What a media file holds: its streams (audio, video, pictures, text) and, for video, the
    /// kind its tags give it (a movie or a TV show episode).
    /// </summary>
    [Flags]
    public enum MediaTypes
    {
        None = 0,
        Audio = 0x1,
        Video = 0x2,
        Photo = 0x4,
        Text = 0x8,
        Movie = 0x10,
        TVShow = 0x20,
    }
}
