/*
 * Holds a single process-wide TRF reference in a static field, null until assigned.
 */
namespace A {
	internal sealed class InstanceHolder05 {
		internal static TRF Instance;
	}
}
