namespace A
{
     sealed class GZV
    {
        /// <summary>
        /// A static FOV reference shared process-wide.
        /// </summary>
        internal static FOV I;
    }
}
