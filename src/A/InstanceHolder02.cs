/*
 * Holds a single process-wide UXF reference in a static field, null until assigned.
 */
namespace A {
	internal sealed class InstanceHolder02 {
		internal static UXF Instance;
	}
}
