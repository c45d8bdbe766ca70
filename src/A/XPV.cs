namespace A
{
     enum XPV
    {
         /// <summary>
         /// Only 1 and 6 are defined, so zero is not a valid value.
         /// </summary>
         I = 1,
         Z = 6
	}
}
