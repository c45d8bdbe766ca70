namespace A
{
     enum FRV
    {
         I = 0,
         Z = 1
	}
}
