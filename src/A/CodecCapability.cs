/*
 * Capability codes. AudioVideo equals Audio | Video (1 | 2 = 3), so a bitwise test against
 * AudioVideo sees both.
 */
namespace A {
    public enum CodecCapability : int {
        Audio = 1,
        Video = 2,
        Subtitle = 4,
        AudioVideo = 3,
        Artwork = 8,
        AacEncoder = 2097153,
        H264Encoder = 2097154,
        Mp3Decoder = 32,
        Mp4Muxer = 64,
        HardwareAcceleration = 1024
    }
}
