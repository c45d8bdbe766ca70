namespace A
{
     enum LJV
    {
         /// <summary>
         /// Negative codes, with Z as zero; the numbering is sparse, so values do not form a range.
         /// </summary>
         I = -1,
         Z = 0,
         DL = -2,
         LL = -19,
         WL = -20,
         QL = -31,
         BL = -32,
         VL = -35,
         OL = -36,
         PL = -37
	}
}
