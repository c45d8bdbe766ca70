/*
 * Holds a single process-wide VVF reference in a static field, null until assigned.
 */
namespace A {
	internal sealed class InstanceHolder04 {
		internal static VVF Instance;
	}
}
