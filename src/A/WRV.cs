namespace A
{
     enum WRV
    {
         I = 0,
         Z
	}
}
