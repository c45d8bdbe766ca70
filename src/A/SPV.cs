namespace A
{
     enum SPV
    {
         /// <summary>
         /// Only 1 and 1000 are valid; zero is not a named value.
         /// </summary>
         I = 1,
         Z = 1000
	}
}
