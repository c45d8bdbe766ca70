/*
 * A single protocol version constant; callers use Current as its integer value.
 */
namespace A {
    public enum AtcProtocolVersion : int {
        Current = 4097
    }
}
