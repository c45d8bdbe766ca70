using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Kind of a media item or attachment, one bit a kind so that a manager can name the kinds it
    /// takes as a set (for example Audio | Video). Unknown is no kind at all. Doc, Ebook, EFile and
    /// Other are kinds of Document: each carries the Document bit too. The photo library names the
    /// same kinds by its own names: ImageCam is Photo, VideoCam is Video (read from the device),
    /// UserPhoto is Image (added from the computer).
    /// </summary>
    [Flags]
    public enum MediaType
    {
        Unknown = 0,
        Audio = 0x1,
        Video = 0x2,
        /// <summary>Same value as Video.</summary>
        VIDEO = Video,
        Image = 0x4,
        Photo = 0x8,
        Picture = 0x10,
        /// <summary>A photo of the device's photo library (as the photo database gives it).</summary>
        ImageCam = Photo,
        /// <summary>A video of the device's photo library (as the photo database gives it).</summary>
        VideoCam = Video,
        /// <summary>A picture the user adds from the computer (the photo upload makes its thumbnails).</summary>
        UserPhoto = Image,
        UserAlbumPhoto = 0x100,
        Music = 0x200,
        HomeVideo = 0x400,
        TVShow = 0x800,
        Ringtone = 0x1000,
        /// <summary>A voice memo: audio, as the voice memo manager takes the recordings it loads.</summary>
        MtRecording = Audio,
        Text = 0x4000,
        Sms = 0x8000,
        Location = 0x10000,
        FaceTime = 0x20000,
        Document = 0x40000,
        Doc = Document | 0x80000,
        Ebook = Document | 0x100000,
        EFile = Document | 0x200000,
        Apps = 0x400000,
        Folder = 0x800000,
        Other = Document | 0x1000000,
    }
}
