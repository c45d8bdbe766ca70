using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.Interop
{
    /// <summary>
    /// One track of the device's iTunesCDB as the iTunesCDB component hands it out
    /// (GetMediaTrack, GetMediaTrackByPid): its persistent id and its location ("iTunes_Control:
    /// Music:F00:ABCD.mp3"). A track that was not found has pid 0.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct MEDIA
    {
        public long pid;

        [MarshalAs(UnmanagedType.BStr)]
        public string Path;
    }
}
