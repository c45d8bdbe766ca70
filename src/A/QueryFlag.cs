/*
 * Two flag values, 1 and 1000, used by IMediaLibraryNative.QueryByGuid and SetFlag.
 */
namespace A {
	internal enum QueryFlag {
		Flag1 = 1,

		Flag1000 = 1000
	}
}
