namespace A
{
     enum VRV
    {
         /// <summary>
         /// Nine sequential values from 0 to 8.
         /// </summary>
         I = 0,
         Z,
         DL,
         LL,
         WL,
         QL,
         BL,
         VL,
         OL
	}
}
