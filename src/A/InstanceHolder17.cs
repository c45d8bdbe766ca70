/*
 * Holds a single process-wide SNF reference in a static field, null until assigned.
 */
namespace A {
	internal sealed class InstanceHolder17 {
		internal static SNF Instance;
	}
}
