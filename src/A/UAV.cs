namespace A
{
     sealed class UAV
    {
        /// <summary>
        /// Uses 'as', so callers must handle a null result for a non-HIP argument.
        /// </summary>
        internal static HIP I(object I)
        {
            return I as HIP;
        }
    }
}
