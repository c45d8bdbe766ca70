using System;

namespace A
{
     public enum DSV
    {
         I = 0,
         Z = 1,
         DL = 2,
         LL = 3,
         WL = 4,
         QL = 5,
         BL = 6,
         VL = 7,
         OL = 8,
         PL = 9,
         SL = 10,
         XL = 11,
         NL = 12,
         IL = 13,
         JL = 14,
         AL = 15,
         TL = 16,
         HL = 17,
         ZL = 18,
         GL = 19,
         YL = 20,
         EL = 21,
         KL = 22,
         FL = 23,
         UL = 24,
         DW = 25,
         LW = 26,
         WW = 27,
         QW = 28,
         BW = 29,
         /// <summary>
         /// The obsolete members alias live values; VW equals I, so switch statements treat them as
         /// duplicates.
         /// </summary>
         [Obsolete("Use Title Instead.")]
         VW = 0,
         [Obsolete("Use Comment Instead.")]
         OW = 5,
         [Obsolete("Use LocationKind Instead.")]
         PW = 4,
         [Obsolete("Use Composer Instead.")]
         SW = 7,
         [Obsolete("Use SeriesName Instead.")]
         XW = 13,
         [Obsolete("Use EpisodeId Instead.")]
         NW = 14
	}
}
