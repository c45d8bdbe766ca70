namespace A
{
     sealed class BHV
    {
        /// <summary>
        /// A static string field that starts as null until it is assigned.
        /// </summary>
        internal static string I;
    }
}
