namespace ZALRELIN
{
    /// <summary>
    /// Paths of the backup protocol ('/' separated) and trimming.
    /// </summary>
    public static class StringUtil
    {
        /// <summary>Joins the parts with one '/' between them (see System.IO.UnixPath.Combine).</summary>
        public static string CombinePath(params string[] parts)
        {
            return System.IO.UnixPath.Combine(parts);
        }

        /// <summary>The text without <paramref name="c"/> at either end; null stays null.</summary>
        public static string TrimChar(string value, char c)
        {
            return value == null ? null : value.Trim(c);
        }
    }
}
