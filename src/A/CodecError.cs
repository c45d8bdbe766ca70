/*
 * Codec failure reasons with gapped codes (1–6, 8, 12, 18, 22); success lives in CodecStatus
 * instead.
 */
namespace A {
    public enum CodecError : int {
        InvalidInput = 1,
        UnsupportedFormat = 2,
        OpenFailed = 3,
        DecodeFailed = 4,
        EncodeFailed = 5,
        WriteFailed = 6,
        Cancelled = 8,
        OutOfMemory = 12,
        Timeout = 18,
        Unknown = 22
    }
}
