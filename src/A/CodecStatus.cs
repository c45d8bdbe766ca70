/*
 * Status of codec calls; only Success, value 0, is named.
 */
namespace A {
    public enum CodecStatus : int {
        Success = 0
    }
}
