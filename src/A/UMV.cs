namespace A
{
     public enum UMV
    {
         /// <summary>
         /// Six public values numbered 0 to 5.
         /// </summary>
         I = 0,
         Z = 1,
         DL = 2,
         LL = 3,
         WL = 4,
         QL = 5
	}
}
