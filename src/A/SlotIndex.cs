/*
 * Slot positions 0 through 41, forty-two valid slots in all, plus None for the absence of a slot.
 */
namespace A {
	internal enum SlotIndex {
		/// <summary>
		/// None is -1 and lies below every valid slot, so a test for a value of at least zero
		/// separates it from real slots.
		/// </summary>
		None = -1,

		Index0 = 0,

		Index1 = 1,

		Index2 = 2,

		Index3 = 3,

		Index4 = 4,

		Index5 = 5,

		Index6 = 6,

		Index7 = 7,

		Index8 = 8,

		Index9 = 9,

		Index10 = 10,

		Index11 = 11,

		Index12 = 12,

		Index13 = 13,

		Index14 = 14,

		Index15 = 15,

		Index16 = 16,

		Index17 = 17,

		Index18 = 18,

		Index19 = 19,

		Index20 = 20,

		Index21 = 21,

		Index22 = 22,

		Index23 = 23,

		Index24 = 24,

		Index25 = 25,

		Index26 = 26,

		Index27 = 27,

		Index28 = 28,

		Index29 = 29,

		Index30 = 30,

		Index31 = 31,

		Index32 = 32,

		Index33 = 33,

		Index34 = 34,

		Index35 = 35,

		Index36 = 36,

		Index37 = 37,

		Index38 = 38,

		Index39 = 39,

		Index40 = 40,

		Index41 = 41

	}
}
