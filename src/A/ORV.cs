namespace A
{
     enum ORV
    {
         /// <summary>
         /// Mixed hexadecimal codes; LL, WL, QL and BL are small values beside three larger tags.
         /// </summary>
         I = 0x0112,
         Z = 0x0132,
         DL = 0x9003,
         LL = 0x0002,
         WL = 0x0004,
         QL = 0x0001,
         BL = 0x0003
	}
}
