namespace A
{
     sealed class JYV
    {
        /// <summary>
        /// A static OOV reference; OOV is disposable, so its owner must dispose it.
        /// </summary>
        internal static OOV I;
    }
}
