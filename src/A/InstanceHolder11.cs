/*
 * Holds a single process-wide JVF reference in a static field, null until assigned.
 */
namespace A {
	internal sealed class InstanceHolder11 {
		internal static JVF Instance;
	}
}
