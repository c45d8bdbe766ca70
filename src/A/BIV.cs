namespace A
{
    static class BIV
    {
        /// <summary>
        /// A placeholder token kept readonly, so it cannot be reassigned at runtime.
        /// </summary>
        public static readonly string I = "$asset_class$";
    }
}
