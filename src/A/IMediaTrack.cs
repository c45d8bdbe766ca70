/*
 * A track contract joining IMediaTrackInfo and others, adding Origin and IsRemote.
 */
namespace A {
    public interface IMediaTrack : ZIH, IMediaTrackInfo, YIH, XIH, WIH, XVD, YJK, BJH, DNH {
        TrackOrigin Origin {
            get;
        }
        bool IsRemote {
            get;
        }
    }
}
