/*
 * A static readonly string, which only this class's static initialization can assign.
 */
namespace A {
    internal static class StaticText {
        public static readonly string Value;
    }
}
