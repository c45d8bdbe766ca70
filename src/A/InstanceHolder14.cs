/*
 * Holds a single process-wide AGK reference in a static field, null until assigned.
 */
namespace A {
	internal sealed class InstanceHolder14 {
		internal static AGK Instance;
	}
}
