/*
 * Keeps one VKF reference in a static field shared by all callers.
 */
namespace A {
    internal sealed class VkfHolder {
        internal static VKF Value;
    }
}
