namespace A
{
     enum LPV
    {
         /// <summary>
         /// Four sequential states numbered 0 to 3.
         /// </summary>
         I,
         Z,
         DL,
         LL
	}
}
