namespace A
{
     enum XOV
    {
         /// <summary>
         /// The values are 2, 3, 5 and 7, not contiguous.
         /// </summary>
         I = 2,
         Z = I + 1,
         DL = I + 3,
         LL = I + 5
	}
}
