namespace A
{
     enum HIV
    {
         /// <summary>
         /// Three states numbered 0 to 2; the default is I.
         /// </summary>
         I = 0,
         Z = 1,
         DL = 2
	}
}
