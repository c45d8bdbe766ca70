namespace A
{
     sealed class VEV
    {
        /// <summary>
        /// Hard cast to DTP; a wrong runtime type throws InvalidCastException.
        /// </summary>
        internal static DTP I(object I)
        {
            return (DTP)I; 
        }
    }
}
