namespace A
{
     enum WPV
    {
         I = 1297101600,
         Z = I + (1 << 8)
	}
}
