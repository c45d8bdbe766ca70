/*
 * Holds a single process-wide XYE reference in a static field, null until assigned.
 */
namespace A {
	internal sealed class InstanceHolder12 {
		internal static XYE Instance;
	}
}
