namespace A
{
     sealed class AHV
    {
        /// <summary>
        /// A single static slot holding an EKQ, shared process-wide.
        /// </summary>
        internal static EKQ I;
    }
}
