namespace A
{
     public enum APV
    {
         I = 0x00000001,
         Z = 0x00000002,
         DL = 0x00000004,
         /// <summary>
         /// LL is the combination Z | DL, which equals 6.
         /// </summary>
         LL = Z | DL,
         WL = 0x00000008,
         QL = 0x00200001,
         /// <summary>
         /// BL equals 0x00200002 and is not a single bit like the others.
         /// </summary>
         BL = QL + 1,
         VL = 0x00000020,
         OL = 0x00000040,
         PL = 0x00000400
	}
}
