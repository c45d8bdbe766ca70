/*
 * The four path query modes, 0 through 3, that IMediaLibraryNative.QueryByPath accepts.
 */
namespace A {
	internal enum PathQueryMode {
		Mode0 = 0,

		Mode1 = 1,

		Mode2 = 2,

		Mode3 = 3
	}
}
