/*
 * Holds a single process-wide IOF reference in a static field, null until assigned.
 */
namespace A {
	internal sealed class InstanceHolder09 {
		internal static IOF Instance;
	}
}
