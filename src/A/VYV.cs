namespace A
{
     sealed class VYV
    {
        /// <summary>
        /// Hard cast to JIV; a wrong type throws, and a null argument returns null.
        /// </summary>
        internal static JIV I(object I)
        {
            return (JIV)I; 
        }
    }
}
