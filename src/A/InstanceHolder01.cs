/*
 * Holds a single process-wide SLF reference in a static field, null until assigned.
 */
namespace A {
	internal sealed class InstanceHolder01 {
		internal static SLF Instance;
	}
}
