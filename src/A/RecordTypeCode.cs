/*
 * Record type codes with explicit values that leave gaps and are listed out of numeric order, for
 * example 204, 203, 201, 206. Code must not rely on the values being contiguous or sorted.
 */
namespace A {
	internal enum RecordTypeCode {
		Code0 = 0x00000000,

		Code2 = 0x00000002,

		Code3 = 0x00000003,

		Code4 = 0x00000004,

		Code5 = 0x00000005,

		Code6 = 0x00000006,

		Code7 = 0x00000007,

		Code8 = 0x00000008,

		Code11 = 0x0000000B,

		Code26 = 0x0000001A,

		Code32 = 0x00000020,

		Code34 = 0x00000022,

		Code204 = 0x000000CC,

		Code203 = 0x000000CB,

		Code201 = 0x000000C9,

		Code206 = 0x000000CE
	}
}
