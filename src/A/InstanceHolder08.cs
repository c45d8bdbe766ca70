/*
 * Holds a single process-wide YJF reference in a static field, null until assigned.
 */
namespace A {
	internal sealed class InstanceHolder08 {
		internal static YJF Instance;
	}
}
