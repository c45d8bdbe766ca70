/*
 * Holds the shared IMediaDatabase in a static field, which is null until set.
 */
namespace A {
	internal sealed class MediaDatabaseHolder {
		internal static IMediaDatabase Instance;
	}
}
