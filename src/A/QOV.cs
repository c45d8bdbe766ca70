namespace A
{
     enum QOV
    {
         /// <summary>
         /// Starts at -1 before Z equals zero, so valid values run from -1 to 25.
         /// </summary>
         I = -1,
         Z = 0,
         DL = 1,
         LL = 2,
         WL = 3,
         QL = 4,
         BL = 5,
         VL = 6,
         OL = 7,
         PL = 8,
         SL = 9,
         XL = 10,
         NL = 11,
         IL = 12,
         /// <summary>
         /// The values continue in single steps up to LW, which equals 25.
         /// </summary>
         JL = 13,
         AL = 14,
         TL = 15,
         HL = 16,
         ZL = 17,
         GL = 18,
         YL = 19,
         EL = 20,
         KL = 21,
         FL = 22,
         UL = 23,
         DW = 24,
         LW = 25
	}
}
