namespace A
{
     sealed class MYV
    {
        /// <summary>
        /// A static meta-file reference shared across the process.
        /// </summary>
        internal static global::Syromex.Multimedia.MetaTags.AbstractMetaFile I;
    }
}
