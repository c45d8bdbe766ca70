namespace A
{
     public enum MPV
    {
         /// <summary>
         /// Four public states numbered 0 to 3.
         /// </summary>
         I,
         Z,
         DL,
         LL
	}
}
