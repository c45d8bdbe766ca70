/*
 * Shares one ProgressChangedEventHandler delegate; the field is null until a handler is stored.
 */
using System.ComponentModel;
namespace A {
    internal sealed class ProgressHandlerHolder {
        internal static ProgressChangedEventHandler Value;
    }
}
