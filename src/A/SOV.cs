namespace A
{
     enum SOV
    {
         I = 0,
         Z = I + 2,
         DL = Z + 1,
         LL = DL + 1,
         WL = LL + 1,
         QL = WL + 1,
         BL = QL + 1,
         /// <summary>
         /// The values are Z=2 up to BL=7, then VL=11, OL=26 and PL=34.
         /// </summary>
         VL = QL + 5,
         OL = QL + 20,
         PL = QL + 28,
         /// <summary>
         /// SL to IL are fixed codes and are not in ascending order.
         /// </summary>
         SL = 204,
         XL = 203,
         NL = 201,
         IL = 206
	}
}
