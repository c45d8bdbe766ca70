/*
 * Holds a single process-wide OVF reference in a static field, null until assigned.
 */
namespace A {
	internal sealed class InstanceHolder07 {
		internal static OVF Instance;
	}
}
