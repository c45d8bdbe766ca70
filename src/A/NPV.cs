namespace A
{
     enum NPV
    {
         /// <summary>
         /// Eleven sequential values from 0 to 10; PPV.XW takes one of them as an argument.
         /// </summary>
         I,
         Z,
         DL,
         LL,
         WL,
         QL,
         BL,
         VL,
         OL,
         PL,
         SL
	}
}
