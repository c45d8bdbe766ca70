namespace A
{
     sealed class SFV
    {
        /// <summary>
        /// A static KQV reference.
        /// </summary>
        internal static KQV I;
    }
}
